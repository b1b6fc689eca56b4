/*
 * Turns the points of one fuel chart into a byte table, stores it in the shared device's setup
 * data, and passes it to GraphWriteCallback with a one-byte code in front. The fueling image's
 * highlight color decides which chart and which table are used. Any exception is reported to App
 * Center Crashes rather than thrown.
 */
using System;
using System.Threading.Tasks;
using MyApp.Models;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    public partial class FuelLoadGraphPage : ContentPage
    {
        #region Public Methods

        public async Task SendToFile()
        {
            try
            {
                var data = new byte[33];
                int count = 0;
                // A LimeGreen fueling image selects the second series and the 64-byte pressure
                // table; otherwise the first series fills the 32-byte vacuum correction table.
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    count = 0;
                    data = new byte[65];
                    // The table is replaced rather than updated, so unfilled entries stay zero; a
                    // series longer than 64 points throws on indexing and is caught below.
                    App.SharedConnectedDevice.SetupTableData.ManifoldVSFuelPressureChartData = new byte[64];
                    foreach (ChartDataPoint item in
                        (System.Collections.Generic.List<ChartDataPoint>)(object)chart.Series[1].ItemsSource)
                    {
                        if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode == 4)
                        {
                            // Convert.ToByte rounds to nearest with ties to even: in mode 4 a Y of
                            // 37 gives 18.5 and stores 18; results outside 0 to 255 throw
                            // OverflowException.
                            App.SharedConnectedDevice.SetupTableData.ManifoldVSFuelPressureChartData[count] = Convert.ToByte(item.Y / 2d);
                        }
                        else
                        {
                            // In other modes Y keeps one decimal place, so 1.5 is stored as 15.
                            App.SharedConnectedDevice.SetupTableData.ManifoldVSFuelPressureChartData[count] = Convert.ToByte(item.Y * 10d);
                        }
                        count++;
                    }

                    // The packet is the code byte followed by the table, one byte longer than the
                    // table.
                    data[0] = Convert.ToByte(228);
                    count = 1;
                    foreach (byte b in App.SharedConnectedDevice.SetupTableData.ManifoldVSFuelPressureChartData)
                    {
                        data[count] = b;
                        count++;
                    }
                }
                else
                {
                    count = 0;
                    data = new byte[33];
                    App.SharedConnectedDevice.SetupTableData.MicroFuelVacuumCorrectionChartData = new byte[32];
                    foreach (ChartDataPoint item in
                        (System.Collections.Generic.List<ChartDataPoint>)(object)chart.Series[0].ItemsSource)
                    {
                        if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode == 4)
                        {
                            // Mode 4 stores Y unscaled here, unlike the halving used for the
                            // pressure table.
                            App.SharedConnectedDevice.SetupTableData.MicroFuelVacuumCorrectionChartData[count] = Convert.ToByte(item.Y);
                        }
                        else
                        {
                            App.SharedConnectedDevice.SetupTableData.MicroFuelVacuumCorrectionChartData[count] = Convert.ToByte(item.Y * 10d);
                        }
                        count++;
                    }
                    data[0] = Convert.ToByte(222);
                    count = 1;
                    foreach (byte b in App.SharedConnectedDevice.SetupTableData.MicroFuelVacuumCorrectionChartData)
                    {
                        data[count] = b;
                        count++;
                    }
                }

                if (data.Length > 1)
                    GraphWriteCallback(data);
            }
            catch (Exception ex)
            {
                // Catches conversion overflow, an index past the table, or a failed cast of
                // ItemsSource.
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }
}
