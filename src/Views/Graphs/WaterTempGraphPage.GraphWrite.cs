/*
 * Turns the highlighted water-temperature compensation curve into a device write. The method
 * checks four selector images in a fixed order and takes the first one whose background is
 * LimeGreen. It scales that chart series' Y values into bytes and stores them on the shared setup
 * table. It then copies them behind a one-byte code into a 19-byte buffer for GraphWriteCallback.
 */
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    public partial class WaterTempGraphPage : ContentPage
    {
        /// <summary>
        /// Each branch pairs one selector image with one chart series index, one SetupTableData
        /// array and one leading code byte.
        /// </summary>
        private async Task writeGraphData(object sender, EventArgs e)
        {
            try
            {
                // j is reused: first as the index into the 18-byte table, then from 1 as the
                // buffer position after the code byte.
                int j = 0;
                // Holds one code byte plus 18 data bytes, so it is exactly 19 long.
                var singleText = new byte[19];
                // Only the first highlighted image in this order is written, even if several are
                // LimeGreen.
                if (waterCompensationStartPrimePulseImage.BackgroundColor == Color.LimeGreen)
                {
                    // The stored array is replaced before it is filled, so an exception partway
                    // leaves it partly written.
                    App.SharedConnectedDevice.SetupTableData.WaterPrimeChartData = new byte[18];
                    foreach (var o in (chart.Series[0].ItemsSource as List<ChartDataPoint>))
                    {
                        // Scales by 10 and rounds to the nearest byte, so Y = 4.2 stores 42; Y*10
                        // outside 0 to 255, or more than 18 points, throws.
                        App.SharedConnectedDevice.SetupTableData.WaterPrimeChartData[j] = Convert.ToByte(o.Y * 10);
                        j++;
                    }

                    // The code byte tells the receiver which table the 18 bytes belong to.
                    singleText[0] = Convert.ToByte(212);
                    j = 1;
                    foreach (var b in App.SharedConnectedDevice.SetupTableData.WaterPrimeChartData)
                    {
                        singleText[j] = b;
                        j++;
                    }
                }
                else if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.WaterAccTPSChartData = new byte[18];
                    foreach (var o in (chart.Series[1].ItemsSource as List<ChartDataPoint>))
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterAccTPSChartData[j] = Convert.ToByte(o.Y * 10);
                        j++;
                    }

                    singleText[0] = Convert.ToByte(211);
                    j = 1;
                    foreach (var b in App.SharedConnectedDevice.SetupTableData.WaterAccTPSChartData)
                    {
                        singleText[j] = b;
                        j++;
                    }
                }
                else if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.WaterAccMAPChartData = new byte[18];
                    foreach (var o in (chart.Series[2].ItemsSource as List<ChartDataPoint>))
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterAccMAPChartData[j] = Convert.ToByte(o.Y * 10);
                        j++;
                    }

                    singleText[0] = Convert.ToByte(210);
                    j = 1;
                    foreach (var b in App.SharedConnectedDevice.SetupTableData.WaterAccMAPChartData)
                    {
                        singleText[j] = b;
                        j++;
                    }
                }
                else if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.WaterStartEnrichmentChartData = new byte[18];
                    foreach (var o in (chart.Series[3].ItemsSource as List<ChartDataPoint>))
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterStartEnrichmentChartData[j] = Convert.ToByte(o.Y * 10);
                        j++;
                    }

                    singleText[0] = Convert.ToByte(209);
                    j = 1;
                    foreach (var b in App.SharedConnectedDevice.SetupTableData.WaterStartEnrichmentChartData)
                    {
                        singleText[j] = b;
                        j++;
                    }
                }

                // With no image highlighted, byte 0 stays 0 and nothing is sent.
                if (singleText[0] != 0)
                {
                    GraphWriteCallback(singleText);
                }
            }
            catch (Exception exc)
            {
                // Overflow, indexing and null-cast failures from the loops are reported here
                // instead of reaching the caller.
                Crashes.TrackError(exc);
            }
        }
    }
}
