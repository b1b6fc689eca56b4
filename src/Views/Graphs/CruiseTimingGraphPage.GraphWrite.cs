/*
 * Writes the selected manifold pressure curve back to the connected device. The low or high series
 * is chosen by whether the low-range image is lime green. Each point's Y value becomes one byte,
 * stored on the shared device's setup table. A 33-byte command is then passed to
 * GraphWriteCallback, and failures are reported to App Center.
 */
using Infragistics.XamarinForms.Controls.Charts;
using System;
using System.Drawing;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Color = Xamarin.Forms.Color;
using Func = System.Func<System.Threading.Tasks.Task>;
using MyApp.Models;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruiseTimingGraphPage : ContentPage
    {
        public async Task SendAdjustMapData()
        {
            try
            {
                // One header byte followed by the 32 table bytes.
                var command = new byte[33];
                var index = 0;
                if (manifoldPressureLowImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataLowData = new byte[32];
                    foreach (var data in chart.Series[0].ItemsSource as System.Collections.Generic.List<ChartDataPoint>)
                    {
                        // Adding 100 shifts chart values into byte range, so Y = -20 becomes 80.
                        // Convert.ToByte throws for results outside 0–255, and a 33rd point
                        // overruns the array. Both cases end in the catch block, while fewer than
                        // 32 points leave trailing zeros.
                        App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataLowData[index] = Convert.ToByte(data.Y + 100.0);
                        index++;
                    }

                    command[0] = Convert.ToByte(0xdb);
                    // The index restarts at 1 so the table lands after the header byte.
                    index = 1;
                    foreach (var data in App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataLowData)
                    {
                        command[index] = data;
                        index++;
                    }
                }
                else
                {
                    App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataHighData = new byte[32];
                    foreach (var data in chart.Series[1].ItemsSource as System.Collections.Generic.List<ChartDataPoint>)
                    {
                        App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataHighData[index] = Convert.ToByte(data.Y + 100.0);
                        index++;
                    }

                    // Same layout as the low branch, with a different header byte.
                    command[0] = Convert.ToByte(0xda);
                    index = 1;
                    foreach (var data in App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataHighData)
                    {
                        command[index] = data;
                        index++;
                    }
                }

                if (command.Length <= 1)
                {
                    return;
                }
                GraphWriteCallback(command);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and GraphWriteCallback is not called. This includes a null
                // ItemsSource from a failed cast.
                Crashes.TrackError(ex);
            }
        }
    }
}
