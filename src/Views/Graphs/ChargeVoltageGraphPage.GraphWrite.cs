/*
 * Packs the selected compensation curve into a 21-byte write packet: one command byte, then 20
 * offset values taken from a chart series. The same values are first stored on the shared device's
 * setup table, then the packet is passed to GraphWriteCallback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;

namespace MyApp.Views.Graphs
{
    public partial class ChargeVoltageGraphPage : ContentPage
    {
        private async Task SaveButton_Clicked()
        {
            try
            {
                // Byte 0 holds the command code and bytes 1 to 20 hold one value per chart point.
                var data = new byte[21];
                var index = 0;
                // A LimeGreen fuelling image selects the fuel curve (series 1, code 202); any
                // other colour writes the timing curve (series 0, code 201).
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.ChargeVoltageFuelCompesationChartData = new byte[20];
                    foreach(var d in (List<ChartDataPoint>)chart.Series[1].ItemsSource)
                    {
                        // Adding 100 shifts Y into byte range, so Y = -5 is stored as 95; a Y
                        // outside -100 to 155 makes Convert.ToByte throw.
                        App.SharedConnectedDevice.SetupTableData.ChargeVoltageFuelCompesationChartData[index] = Convert.ToByte(d.Y + 100);
                        index++;
                    }
                    data[0] = Convert.ToByte(202);
                    // Restarting at 1 keeps the command byte in place at data[0].
                    index = 1;
                    foreach(var s in App.SharedConnectedDevice.SetupTableData.ChargeVoltageFuelCompesationChartData)
                    {
                        data[index] = s;
                        index++;
                    }
                }
                else
                {
                    App.SharedConnectedDevice.SetupTableData.ChargeVoltageTimingCompesationChartData = new byte[20];
                    foreach(var d in (List<ChartDataPoint>)chart.Series[0].ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.ChargeVoltageTimingCompesationChartData[index] = Convert.ToByte(d.Y + 100);
                        index++;
                    }
                    data[0] = Convert.ToByte(201);
                    index = 1;
                    foreach(var s in App.SharedConnectedDevice.SetupTableData.ChargeVoltageTimingCompesationChartData)
                    {
                        data[index] = s;
                        index++;
                    }
                }
                
                if (data.Length > 1)
                {
                    GraphWriteCallback(data);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including more than 20 points, is reported and then swallowed, so
                // no packet is sent, though the stored array may already be partly filled.
                Crashes.TrackError(ex);
            }
        }
    }
}
