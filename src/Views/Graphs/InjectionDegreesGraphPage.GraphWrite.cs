/*
 * Writes the injection-degrees curve shown on the chart back to the connected device. Update picks
 * the primary or secondary series, scales each point into a fresh 15-byte table on the shared
 * setup data, then copies that table behind a one-byte opcode into a 16-byte command passed to
 * GraphWriteCallback. Errors are reported to App Center, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    public partial class InjectionDegreesGraphPage : ContentPage
    {
        private async Task Update()
        {
            try
            {
                var writeCommand = 0;
                var commandBytes = new byte[16];

                // A LimeGreen primary image marks the primary table as active; any other colour
                // writes the secondary table from series 1.
                if (injectionDegreesPrimaryImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.InjectionDegreesPrimaryChartData = new byte[15];
                    foreach (var item in (List<ChartDataPoint>)chart.Series[0].ItemsSource)
                    {
                        // Point i sits at i*10 on the RPM axis, so with RPMRange 80 only entries 0
                        // to 8 are filled and the rest stay zero.
                        if (writeCommand * 10 <= App.SharedConnectedDevice.SetupTableData.RPMRange)
                        {
                            // Convert.ToByte rounds halves to even, so Y 125 stores 12 and Y 135
                            // stores 14.
                            App.SharedConnectedDevice.SetupTableData.InjectionDegreesPrimaryChartData[writeCommand] = Convert.ToByte(item.Y / 10d);
                        }
                        writeCommand++;
                    }

                    commandBytes[0] = Convert.ToByte(204);

                    // Table bytes start at offset 1 because byte 0 holds the opcode, so the 15
                    // entries fill the rest of the 16-byte command.
                    writeCommand = 1;
                    foreach (var item in App.SharedConnectedDevice.SetupTableData.InjectionDegreesPrimaryChartData)
                    {
                        commandBytes[writeCommand] = item;
                        writeCommand++;
                    }
                }
                else
                {
                    App.SharedConnectedDevice.SetupTableData.InjectionDegreesSecondaryChartData = new byte[15];
                    foreach (var item in (List<ChartDataPoint>)chart.Series[1].ItemsSource)
                    {
                        if (writeCommand * 10 <= App.SharedConnectedDevice.SetupTableData.RPMRange)
                        {
                            App.SharedConnectedDevice.SetupTableData.InjectionDegreesSecondaryChartData[writeCommand] = Convert.ToByte(item.Y / 10d);
                        }
                        writeCommand++;
                    }

                    commandBytes[0] = Convert.ToByte(196);

                    writeCommand = 1;
                    foreach (var item in App.SharedConnectedDevice.SetupTableData.InjectionDegreesSecondaryChartData)
                    {
                        commandBytes[writeCommand] = item;
                        writeCommand++;
                    }
                }

                if (commandBytes.Length > 1)
                {
                    GraphWriteCallback(commandBytes);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a scaled value above 255, lands here and nothing is sent.
                Crashes.TrackError(ex);
            }
        }
    }
}
