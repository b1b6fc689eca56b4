/*
 * Builds a 19-byte write command from one of two chart series, saves that series as bytes in the
 * shared device's setup table, and passes the command to GraphWriteCallback. The lime-green
 * fueling image selects the fuel series and table; any other colour selects timing. Exceptions are
 * reported to Crashes.TrackError rather than rethrown.
 */
using System;
using System.Threading.Tasks;

using Infragistics.XamarinForms.Controls.Charts;

using Microsoft.AppCenter.Crashes;

using MyApp.Models;
using MyApp.ViewModels;

using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    /// <summary>
    /// View to setup the water temp compensation for base timing and fueling.
    /// </summary>
    public partial class WaterTempCompGraphPage
    {
        /// <summary>
        /// Worker method to send the water temperature compensation chart command.
        /// </summary>
        private async Task SendTemperatureChartCommand()
        {
            try
            {
                int compareIndex = 0;

                byte[] command = new byte[19];

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    //  Send fuel compensation data
                    App.SharedConnectedDevice.SetupTableData.WaterTemperatureFuelChartData = new byte[18];

                    // Each Y is shifted by 100 into byte range, so Y = -20 is stored as 80. Y
                    // below -100 or above 155 makes Convert.ToByte throw, and more than 18 points
                    // overflows the array.
                    foreach (ChartDataPoint temperatureUnit in chart.Series[1].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterTemperatureFuelChartData[compareIndex] = Convert.ToByte(temperatureUnit.Y + 100);
                        compareIndex++;
                    }

                    //  1st byte is unit control
                    command[0] = Convert.ToByte(214);

                    // Index 0 holds the table selector, so the 18 stored bytes fill indexes 1 to
                    // 18.
                    compareIndex = 1;

                    foreach (var temperatureUnit in App.SharedConnectedDevice.SetupTableData.WaterTemperatureFuelChartData)
                    {
                        command[compareIndex] = temperatureUnit;
                        compareIndex++;
                    }
                }
                else
                {
                    //  Send timing compensation data
                    App.SharedConnectedDevice.SetupTableData.WaterTemperatureTimingChartData = new byte[18];

                    // Same conversion and limits as the fuel branch, using series 0.
                    foreach (ChartDataPoint temperatureUnit in chart.Series[0].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterTemperatureTimingChartData[compareIndex] = Convert.ToByte(temperatureUnit.Y + 100);
                        compareIndex++;
                    }

                    //  1st byte is unit control
                    command[0] = Convert.ToByte(213);

                    compareIndex = 1;

                    foreach (var temperatureUnit in App.SharedConnectedDevice.SetupTableData.WaterTemperatureTimingChartData)
                    {
                        command[compareIndex] = temperatureUnit;
                        compareIndex++;
                    }
                }

                //  Write the chart information
                if (command.Length > 1)
                {
                    // If the series had fewer than 18 points, the remaining bytes are still zero
                    // when sent.
                    GraphWriteCallback.Invoke(command);
                }
            }
            catch (System.Exception exception)
            {
                // The stored table array may already be replaced or partly filled when this catch
                // runs, and no command is sent.
                Crashes.TrackError(exception);
            }
        }
    }
}
