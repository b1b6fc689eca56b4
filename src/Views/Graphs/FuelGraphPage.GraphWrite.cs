/*
 * Turns the fuel compensation chart the user has selected into a 33-byte write frame and hands it
 * to whoever set GraphWriteCallback. The selected table is the one whose selector image has a
 * LimeGreen background. Its series points are encoded into a new 32-byte array that replaces the
 * matching table on App.SharedConnectedDevice.SetupTableData. That array is copied after a command
 * byte and passed on. Any exception is reported to App Center instead of being rethrown.
 */
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FuelGraphPage : ContentPage
    {
        /// <summary>
        /// Receives the 33-byte frame: byte 0 is a command code from 223 to 227, and bytes 1 to 32
        /// are the table. It must be assigned before a write, or the call throws and the error is
        /// only logged.
        /// </summary>
        public Action<Byte[]> GraphWriteCallback;

        async Task OnImageReleased(object sender, EventArgs e)
        {
            try
            {
                // First indexes the new table array, then is reset to 1 to index the payload after
                // the command byte.
                int pos = 0;
                Byte[] payload = new Byte[33];

                // The branches are tested in order and the first LimeGreen selector wins. Each
                // selector maps to one series index (0 to 4) and one command code (227 down to
                // 223).
                if (fuelRPMCompesationLowImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.LowCompensationPressureChartData = new Byte[32];
                    foreach (ChartDataPoint point in (List<ChartDataPoint>)chart.Series[0].ItemsSource)
                    {
                        // Stores each point as Y + 100, so Y = -20 becomes 80. Y outside -100 to
                        // 155 makes Convert.ToByte throw. A series with fewer than 32 points
                        // leaves trailing zeros; one with more throws IndexOutOfRangeException.
                        // Either exception lands in the catch after the shared table was already
                        // replaced.
                        App.SharedConnectedDevice.SetupTableData.LowCompensationPressureChartData[pos] = Convert.ToByte(point.Y + 100);
                        pos++;
                    }

                    payload[0] = Convert.ToByte(227); // cmd #227
                    pos = 1; // offset
                    foreach (Byte dataByte in App.SharedConnectedDevice.SetupTableData.LowCompensationPressureChartData)
                    {
                        payload[pos] = dataByte;
                        pos++;
                    }
                }
                else if (fuelRPMCompesationLowCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.LowCruiseCompensationPressureChartData = new Byte[32];
                    foreach (ChartDataPoint point in (List<ChartDataPoint>)chart.Series[1].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.LowCruiseCompensationPressureChartData[pos] = Convert.ToByte(point.Y + 100);
                        pos++;
                    }

                    payload[0] = Convert.ToByte(226); // cmd #226
                    pos = 1; // offset
                    foreach (Byte dataByte in App.SharedConnectedDevice.SetupTableData.LowCruiseCompensationPressureChartData)
                    {
                        payload[pos] = dataByte;
                        pos++;
                    }
                }
                else if (fuelRPMCompesationCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.CruiseCompensationPressureChartData = new byte[32];
                    foreach (ChartDataPoint point in (List<ChartDataPoint>)chart.Series[2].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.CruiseCompensationPressureChartData[pos] = Convert.ToByte(point.Y + 100);
                        pos++;
                    }

                    payload[0] = Convert.ToByte(225); // cmd #225
                    pos = 1; // offset
                    foreach (Byte dataByte in App.SharedConnectedDevice.SetupTableData.CruiseCompensationPressureChartData)
                    {
                        payload[pos] = dataByte;
                        pos++;
                    }
                }
                else if (fuelRPMCompesationHighCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.HighCruiseCompensationPressureChartData = new byte[32];
                    foreach (ChartDataPoint point in (List<ChartDataPoint>)chart.Series[3].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.HighCruiseCompensationPressureChartData[pos] = Convert.ToByte(point.Y + 100);
                        pos++;
                    }

                    payload[0] = Convert.ToByte(224); // cmd #224
                    pos = 1; // offset
                    foreach (Byte dataByte in App.SharedConnectedDevice.SetupTableData.HighCruiseCompensationPressureChartData)
                    {
                        payload[pos] = dataByte;
                        pos++;
                    }
                }
                else if (fuelRPMCompesationWOTImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.WOTCompensationPressureChartData = new byte[32];
                    foreach (ChartDataPoint point in (List<ChartDataPoint>)chart.Series[4].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.WOTCompensationPressureChartData[pos] = Convert.ToByte(point.Y + 100);
                        pos++;
                    }

                    payload[0] = Convert.ToByte(223); // cmd #223
                    pos = 1; // offset
                    foreach (byte dataByte in App.SharedConnectedDevice.SetupTableData.WOTCompensationPressureChartData)
                    {
                        payload[pos] = dataByte;
                        pos++;
                    }
                }

                // Byte 0 stays 0 only when no selector is LimeGreen, so nothing is sent in that
                // case.
                if (payload[0] != 0)
                {
                    GraphWriteCallback(payload);
                }
            }
            catch (Exception exception)
            {
                // The exception is logged but not rethrown, so the caller sees no failure and no
                // frame is sent.
                Crashes.TrackError(exception);
            }
        }
    }
}
