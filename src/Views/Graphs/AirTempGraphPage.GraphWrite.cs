/*
 * Converts the air-temperature chart into a 19-byte frame and hands it to GraphWriteCallback.
 * WriteData picks the fuel curve (series 1) or the timing curve (series 0) by the colour of
 * fuelingImage. It stores the offset bytes in the shared SetupTableData, then copies them behind a
 * one-byte header.
 */
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MyApp.Models;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirTempGraphPage : ContentPage
    {
        async Task WriteData()
        {
            try
            {
                int counter = 0;
                byte[] data = new byte[19];

                // LimeGreen on fuelingImage selects the fuel table; any other colour falls through
                // to timing.
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    App.SharedConnectedDevice.SetupTableData.AirTemperatureFuelChartData = new byte[18];

                    foreach (var dataPoint in ((List<ChartDataPoint>)chart.Series[1].ItemsSource))
                    {
                        // Y is shifted by 100 to fit an unsigned byte, so Y = -20 is stored as 80.
                        // A Y outside -100..155, or more than 18 points, throws and lands in the
                        // catch below.
                        App.SharedConnectedDevice.SetupTableData.AirTemperatureFuelChartData[counter] = Convert.ToByte(dataPoint.Y + 100);
                        ++counter;
                    }

                    // Header byte 208 marks a fuel frame. The 18 table bytes then fill
                    // data[1..18].
                    data[0] = Convert.ToByte(208);
                    counter = 1;
                    foreach (var item in App.SharedConnectedDevice.SetupTableData.AirTemperatureFuelChartData)
                    {
                        data[counter] = item;
                        counter++;
                    }
                }
                else
                {
                    App.SharedConnectedDevice.SetupTableData.AirTemperatureTimingChartData = new byte[18];

                    foreach (var dataPoint in ((List<ChartDataPoint>)chart.Series[0].ItemsSource))
                    {
                        App.SharedConnectedDevice.SetupTableData.AirTemperatureTimingChartData[counter] = Convert.ToByte(dataPoint.Y + 100);
                        ++counter;
                    }
                    // Header byte 207 marks a timing frame, built the same way as the fuel frame.
                    data[0] = Convert.ToByte(207);
                    counter = 1;
                    foreach (var item in App.SharedConnectedDevice.SetupTableData.AirTemperatureTimingChartData)
                    {
                        data[counter] = item;
                        counter++;
                    }
                }

                if (data.Length > 1)
                    GraphWriteCallback(data);
            }
            catch (Exception dissmissModalAnimation)
            {
                // Failures are reported to App Center and not rethrown, so the callback is skipped
                // for that write.
                Crashes.TrackError(dissmissModalAnimation);
            }
        }
    }
}
