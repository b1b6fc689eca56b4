/*
 * Event handlers for a fuel-load graph page. Nudging a split-fuel marker moves one of the vertical
 * marker lines (chart series 2 to 6) right by a quarter step. The new spot is capped at the next
 * marker or at the axis maximum, scaled to an integer, stored in the shared device setup table
 * data and sent with ThreePartWriteCallback. The other handlers write flash, copy picker or toggle
 * state into the BaseViewModel binding context, show or hide the settings dialog, and send the two
 * numeric up-down values once loadCompleted is set. Most handlers catch exceptions and report them
 * through App Center Crashes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.ViewModels;
using Xamarin.Forms.Xaml;
using MyApp.Models;

namespace MyApp.Views.Graphs
{
    public partial class FuelLoadGraphPage : ContentPage
    {

        /// <summary>
        /// Moves the marker chosen by splitFuelPicker (index 0 to 4 maps to series 2 to 6) one
        /// quarter step right. Each marker is a two-point line from Y 0 to Y 20 at one X value, so
        /// only the first point's X is read.
        /// </summary>
        private void tuneSplitFuelRight_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                int seriesToEdit = 0;
                // The step is measured on series 1 when fuelingImage is LimeGreen, and on series 0
                // otherwise.
                if (fuelingImage.BackgroundColor == Color.LimeGreen) { seriesToEdit = 1; } else { seriesToEdit = 0; }
                // The X axis interval is the default step, used when the measured series has no
                // points.
                var increment = ((NumericXAxis)chart.Axes[0]).Interval;
                if (((List<ChartDataPoint>)chart.Series[seriesToEdit].ItemsSource).Count > 0)
                {
                    // When the series has data, the spacing of its first two points replaces the
                    // axis interval. For example, points at X 0 and X 2 give a spacing of 2.
                    increment = ((List<ChartDataPoint>)chart.Series[seriesToEdit].ItemsSource)[1].X - ((List<ChartDataPoint>)chart.Series[seriesToEdit].ItemsSource)[0].X;
                }
                // Dividing by four gives a finer nudge. The spacing of 2 above becomes 0.5.
                increment = increment / 4;
                double currentPosition = 0;
                double nextPosition = 0;
                double thirdPosition = 0;
                double fourthPosition = 0;
                double fifthPosition = 0;
                List<ChartDataPoint> newSeries = new List<ChartDataPoint>();
                List<ChartDataPoint> otherSeries = new List<ChartDataPoint>();
                switch (splitFuelPicker.SelectedIndex)
                {
                    case 0:
                        currentPosition = ((List<ChartDataPoint>)chart.Series[2].ItemsSource)[0].X;
                        nextPosition = ((List<ChartDataPoint>)chart.Series[3].ItemsSource)[0].X;
                        // The marker may not pass the next marker. For example, with the current
                        // marker at 3.0, the next at 3.3 and a step of 0.5, 3.5 is not below 3.3,
                        // so the marker lands exactly on 3.3.
                        if ((currentPosition + increment) < nextPosition) { currentPosition = currentPosition + increment; } else { currentPosition = nextPosition; }
                        newSeries.Add(new ChartDataPoint(currentPosition, 0));
                        newSeries.Add(new ChartDataPoint(currentPosition, 20));
                        // A new list is assigned, not an edit of the existing one, so the chart
                        // gets a fresh ItemsSource for the moved line.
                        chart.Series[2].ItemsSource = newSeries;
                        // Converts the chart X value to a stored integer as X * 255 / MapScale *
                        // 10, rounded to a whole number. For example, X 2.5 with MapScale 100
                        // gives 6.375 * 10 = 63.75, which rounds to 64. Decimal math is used
                        // throughout. A MapScale of zero throws, and the catch below reports it.
                        App.SharedConnectedDevice.SetupTableData.FirstSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(currentPosition) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        // Sends the new value to the device using the same first code as the other
                        // splits and a second code specific to this split.
                        ThreePartWriteCallback(0xE6, 0x5D, (byte)App.SharedConnectedDevice.SetupTableData.FirstSplitFuel);
                        break;
                    case 1:
                        nextPosition = ((List<ChartDataPoint>)chart.Series[3].ItemsSource)[0].X;
                        thirdPosition = ((List<ChartDataPoint>)chart.Series[4].ItemsSource)[0].X;
                        if ((nextPosition + increment) < thirdPosition) { nextPosition = nextPosition + increment; } else { nextPosition = thirdPosition; }
                        newSeries.Add(new ChartDataPoint(nextPosition, 0));
                        newSeries.Add(new ChartDataPoint(nextPosition, 20));
                        chart.Series[3].ItemsSource = newSeries;
                        App.SharedConnectedDevice.SetupTableData.SecondSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(nextPosition) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback(0xE6, 0x28, (byte)App.SharedConnectedDevice.SetupTableData.SecondSplitFuel);
                        break;
                    case 2:
                        thirdPosition = ((List<ChartDataPoint>)chart.Series[4].ItemsSource)[0].X;
                        fourthPosition = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;
                        if ((thirdPosition + increment) < fourthPosition) { thirdPosition = thirdPosition + increment; } else { thirdPosition = fourthPosition; }
                        newSeries.Add(new ChartDataPoint(thirdPosition, 0));
                        newSeries.Add(new ChartDataPoint(thirdPosition, 20));
                        chart.Series[4].ItemsSource = newSeries;
                        App.SharedConnectedDevice.SetupTableData.ThirdSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(thirdPosition) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback(0xE6, 0x39, (byte)App.SharedConnectedDevice.SetupTableData.ThirdSplitFuel);
                        break;
                    case 3:
                        fourthPosition = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;
                        fifthPosition = ((List<ChartDataPoint>)chart.Series[6].ItemsSource)[0].X;
                        if ((fourthPosition + increment) < fifthPosition) { fourthPosition = fourthPosition + increment; } else { fourthPosition = fifthPosition; }
                        newSeries.Add(new ChartDataPoint(fourthPosition, 0));
                        newSeries.Add(new ChartDataPoint(fourthPosition, 20));
                        chart.Series[5].ItemsSource = newSeries;
                        App.SharedConnectedDevice.SetupTableData.FourthSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(fourthPosition) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback(0xE6, 0x29, (byte)App.SharedConnectedDevice.SetupTableData.FourthSplitFuel);
                        break;
                    case 4:
                        fifthPosition = ((List<ChartDataPoint>)chart.Series[6].ItemsSource)[0].X;
                        // The last marker has no marker after it, so the X axis maximum is its cap
                        // instead.
                        if ((fifthPosition + increment) < ((NumericXAxis)chart.Axes[0]).MaximumValue) { fifthPosition = fifthPosition + increment; } else
                        {
                            fifthPosition = ((NumericXAxis)chart.Axes[0]).MaximumValue;
                        }
                        newSeries.Add(new ChartDataPoint(fifthPosition, 0));
                        newSeries.Add(new ChartDataPoint(fifthPosition, 20));
                        chart.Series[6].ItemsSource = newSeries;
                        App.SharedConnectedDevice.SetupTableData.FifthSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(fifthPosition) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback(0xE6, 0x60, (byte)App.SharedConnectedDevice.SetupTableData.FifthSplitFuel);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Hands off to FlashWriteCallback with no checks of its own.
        /// </summary>
        private void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            FlashWriteCallback();
        }

        private void tuningModePicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                var basewm = (BaseViewModel)BindingContext;
                // Copies the picker index into the view model so bound views can react to the
                // chosen tuning mode.
                basewm.GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneMenu_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var basewm = (BaseViewModel)BindingContext;
                // Toggles the tune options panel size between 0 (collapsed) and 175.
                if (basewm.GraphTuneOptionsSize == 0 ) { basewm.GraphTuneOptionsSize = 175; } else { basewm.GraphTuneOptionsSize = 0; }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void closeSettings_Tapped(System.Object sender, System.EventArgs e)
        {
            settingsDialog.IsVisible = false;
        }

        private void openSettings_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Toggles visibility, so a second tap closes the dialog again. Any exception here
                // is swallowed without being reported.
                settingsDialog.IsVisible = !settingsDialog.IsVisible;
            }
            catch(Exception )
            {

            }
        }

        private void fuelOffsetNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                // Writes only after loadCompleted is set, so value changes made while the page
                // fills its controls do not send device writes.
                if (loadCompleted && loadCompleted)
                {
                    // Stores the offset in tenths. For example, 1.5 becomes 15. Convert.ToInt32 on
                    // a double rounds to even at a midpoint.
                    App.SharedConnectedDevice.SetupTableData.FuelOffset = Convert.ToInt32(fuelOffsetNumericUpDown.Value * 10);
                    // Convert.ToByte throws OverflowException for values outside 0 to 255. The
                    // catch reports that, and no write is sent.
                    ThreePartWriteCallback(0xE6, 0x7B, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelOffset));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelRatioNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted && loadCompleted)
                {
                    // Rounds the control value to a whole number with no scaling. A midpoint such
                    // as 2.5 rounds to 2.
                    App.SharedConnectedDevice.SetupTableData.InjectorRatio = Convert.ToInt32(fuelRatioNumericUpDown.Value);
                    // As with the offset, a value outside the byte range throws before the write
                    // and is reported by the catch.
                    ThreePartWriteCallback(0xE6, 0x03, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.InjectorRatio));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
