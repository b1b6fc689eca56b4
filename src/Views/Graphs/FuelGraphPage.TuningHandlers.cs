/*
 * Handles the fuel graph page's taps: tuning the selected curve, moving the cursor, picking one of
 * five curves, toggling show-all, the tuning mode and the tune menu. The five curves sit in chart
 * Series 0 to 4, and Series 5 is the cursor, a two-point vertical line whose X marks the selected
 * cell. Which curve a tap acts on is read fresh each time from which selection image has a
 * LimeGreen background. Tuning handlers edit the points of the selected list in place, reassign it
 * to its series, refresh the label and then await OnImageReleased. Selection handlers only
 * recolour the images and call BindGraph, which rebuilds the curves. Show-all, tuning mode and
 * menu size live in the BaseViewModel bound as BindingContext.
 */
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using MyApp.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    public partial class FuelGraphPage : ContentPage
    {
        /// <summary>
        /// Lowers the selected curve by 1, in the way the tuning mode picker selects, never below
        /// the Y axis minimum.
        /// </summary>
        private async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The curve index follows the highlighted image: low cruise 1, cruise 2, high
                // cruise 3, WOT 4. If none of those is LimeGreen, the low curve, Series 0, is
                // used. The same chain is repeated in each handler below.
                int tuneIndex = 0;

                if (fuelRPMCompesationLowCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 1;
                }
                else if (fuelRPMCompesationCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 2;
                }
                else if (fuelRPMCompesationHighCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 3;
                }
                else if (fuelRPMCompesationWOTImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 4;
                }

                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[tuneIndex].ItemsSource;
                // The cursor's X is the map value the modes compare against, and points are
                // matched to it by exact equality.
                double selectedMapValue = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;
                // Axes[1] is taken to be the Y axis, and its minimum is the floor that no point is
                // lowered past.
                double yMin = ((NumericYAxis)this.chart.Axes[1]).MinimumValue;
                double adjustment = 1;

                // Picker values outside 0 to 4, such as -1 when nothing is selected, match no case
                // and change nothing. The label refresh and OnImageReleased still run.
                int tuningModeIndex = tuningModePicker.SelectedIndex;
                switch (tuningModeIndex)
                {
                    case 1: // RPM
                        foreach (ChartDataPoint dataPoint in chartData)
                        {
                            // For example, with yMin -20 a point at -19.5 would go to -20.5, so it
                            // is set to -20 instead. A point already below yMin is raised to it.
                            if ((dataPoint.Y-adjustment) >= yMin)
                            {
                                dataPoint.Y -= adjustment;
                            }
                            else
                            {
                                dataPoint.Y = yMin;
                            }
                        }
                        break;
                    case 3: // MAP Above
                        foreach (ChartDataPoint dataPoint in chartData)
                        {
                            // Only points at or right of the cursor are lowered.
                            if(dataPoint.X >= selectedMapValue)
                            {
                                if ((dataPoint.Y - adjustment) >= yMin)
                                {
                                    dataPoint.Y -= adjustment;
                                }
                                else
                                {
                                    dataPoint.Y = yMin;
                                }
                            }
                        }
                        break;
                    case 2: // MAP Below
                        foreach (ChartDataPoint dataPoint in chartData)
                        {
                            // Only points at or left of the cursor are lowered.
                            if (dataPoint.X <= selectedMapValue)
                            {
                                if ((dataPoint.Y - adjustment) >= yMin)
                                {
                                    dataPoint.Y -= adjustment;
                                }
                                else
                                {
                                    dataPoint.Y = yMin;
                                }
                            }
                        }
                        break;
                    case 0: // MAP
                        foreach (ChartDataPoint dataPoint in chartData)
                        {
                            // Only the first point exactly at the cursor's X is lowered. If no
                            // point matches, the curve is unchanged.
                            if (dataPoint.X == selectedMapValue)
                            {
                                if ((dataPoint.Y - adjustment) >= yMin)
                                {
                                    dataPoint.Y -= adjustment;
                                }
                                else
                                {
                                    dataPoint.Y = yMin;
                                }
                                break;
                            }
                        }
                        break;
                    case 4: // MAP Row
                        foreach (ChartDataPoint dataPoint in chartData)
                        {
                            // Mode 4 ignores the step: every point takes the Y of the point at the
                            // cursor, the same flattening that initialiseGraph_Tapped performs.
                            if (dataPoint.X == selectedMapValue)
                            {
                                foreach (ChartDataPoint data in chartData)
                                {
                                    data.Y = dataPoint.Y;
                                }

                                break;
                            }
                        }
                        break;
                }

                // Forces graph refresh
                chart.Series[tuneIndex].ItemsSource = chartData;

                SetGraphInfoLabel();
                // Awaited last, after the list and the label already show the new values.
                await OnImageReleased(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Moves the cursor one point left along the selected curve, drawing it again as a vertical
        /// line from the Y minimum to the Y maximum at that point's X.
        /// </summary>
        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                int tuneIndex = 0;

                if (fuelRPMCompesationLowCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 1;
                }
                else if (fuelRPMCompesationCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 2;
                }
                else if (fuelRPMCompesationHighCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 3;
                }
                else if (fuelRPMCompesationWOTImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 4;
                }

                List<ChartDataPoint> adjustmentPoint = new List<ChartDataPoint>();
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[tuneIndex].ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[5].ItemsSource;

                // Find compares X exactly. With no match it returns null and IndexOf gives -1, so
                // a left move then does nothing.
                var currentMapCell = chartData.Find(p => p.X == adjustmentPoints[0].X);
                int currentIndex = chartData.IndexOf(currentMapCell);

                // At the first point, index 0, there is no left neighbour and the cursor stays
                // put.
                if (currentIndex >= 1)
                {
                    adjustmentPoint.Add(new ChartDataPoint(chartData[currentIndex - 1].X, ((NumericYAxis)this.chart.Axes[1]).MinimumValue));
                    adjustmentPoint.Add(new ChartDataPoint(chartData[currentIndex - 1].X, ((NumericYAxis)this.chart.Axes[1]).MaximumValue));
                    // The cursor gets a new two-point list rather than having its existing points
                    // moved.
                    chart.Series[5].ItemsSource = adjustmentPoint;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Moves the cursor one point right, built the same way as tuneLeft_Tapped.
        /// </summary>
        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                int tuneIndex = 0;

                if (fuelRPMCompesationLowCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 1;
                }
                else if (fuelRPMCompesationCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 2;
                }
                else if (fuelRPMCompesationHighCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 3;
                }
                else if (fuelRPMCompesationWOTImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 4;
                }

                List<ChartDataPoint> adjustmentPoint = new List<ChartDataPoint>();
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[tuneIndex].ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[5].ItemsSource;

                var currentMapCell = chartData.Find(p => p.X == adjustmentPoints[0].X);
                int currentIndex = chartData.IndexOf(currentMapCell);

                // Stops at the last point. If no point matched the cursor's X, currentIndex is -1,
                // so the cursor jumps to the first point.
                if (currentIndex + 1 < chartData.Count)
                {
                    adjustmentPoint.Add(new ChartDataPoint(chartData[currentIndex + 1].X, ((NumericYAxis)this.chart.Axes[1]).MinimumValue));
                    adjustmentPoint.Add(new ChartDataPoint(chartData[currentIndex + 1].X, ((NumericYAxis)this.chart.Axes[1]).MaximumValue));
                    chart.Series[5].ItemsSource = adjustmentPoint;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        
        private void showHideImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A transparent image means lines are hidden, so a tap shows them and sets the
                // view model flag. A LimeGreen image means the reverse. BindGraph then rebuilds
                // the series either way.
                BaseViewModel currentView = (BaseViewModel)this.BindingContext;
                if (showHideImage.BackgroundColor == Color.Transparent)
                {
                    // Show all graph lines
                    showHideImage.BackgroundColor = Color.LimeGreen;
                    currentView.ShowAllGraphLines = true;
                }
                else
                {
                    // Hide all graph lines
                    showHideImage.BackgroundColor = Color.Transparent;
                    currentView.ShowAllGraphLines = false;
                }
                BindGraph();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets every point of the selected curve to the value at the cursor, matched by exact X.
        /// If no point sits at the cursor, nothing changes, though the label refresh and
        /// OnImageReleased still run.
        /// </summary>
        private async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                int tuneIndex = 0;

                if (fuelRPMCompesationLowCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 1;
                }
                else if (fuelRPMCompesationCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 2;
                }
                else if (fuelRPMCompesationHighCruiseImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 3;
                }
                else if (fuelRPMCompesationWOTImage.BackgroundColor == Color.LimeGreen)
                {
                    tuneIndex = 4;
                }

                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[tuneIndex].ItemsSource;
                double selectedMapValue = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;

                // The first point whose X equals the cursor's supplies the value, and the loop
                // stops there.
                foreach (ChartDataPoint dataPoint in chartData)
                {
                    if (dataPoint.X == selectedMapValue)
                    {
                        foreach (ChartDataPoint data in chartData)
                        {
                            data.Y = dataPoint.Y;
                        }

                        break;
                    }
                }

                chart.Series[tuneIndex].ItemsSource = chartData;

                SetGraphInfoLabel();
                await OnImageReleased(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Each of the five selection handlers leaves exactly one image LimeGreen and the other
        /// four transparent, which the tuneIndex chains rely on. Tapping the curve already selected
        /// skips both the recolouring and the rebind.
        /// </summary>
        private void low_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (fuelRPMCompesationLowImage.BackgroundColor != Color.LimeGreen)
                {
                    fuelRPMCompesationLowImage.BackgroundColor = Color.LimeGreen;
                    fuelRPMCompesationLowCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationHighCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationWOTImage.BackgroundColor = Color.Transparent;

                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void lowCruise_Tapped(object sender, EventArgs e)
        {
            try 
            {
                if (fuelRPMCompesationLowCruiseImage.BackgroundColor != Color.LimeGreen)
                {
                    fuelRPMCompesationLowImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationLowCruiseImage.BackgroundColor = Color.LimeGreen;
                    fuelRPMCompesationCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationHighCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationWOTImage.BackgroundColor = Color.Transparent;
                    
                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        private void cruise_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (fuelRPMCompesationCruiseImage.BackgroundColor != Color.LimeGreen)
                {
                    fuelRPMCompesationLowImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationLowCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationCruiseImage.BackgroundColor = Color.LimeGreen;
                    fuelRPMCompesationHighCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationWOTImage.BackgroundColor = Color.Transparent;

                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void highCruise_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (fuelRPMCompesationHighCruiseImage.BackgroundColor != Color.LimeGreen)
                {
                    fuelRPMCompesationLowImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationLowCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationHighCruiseImage.BackgroundColor = Color.LimeGreen;
                    fuelRPMCompesationWOTImage.BackgroundColor = Color.Transparent;

                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void wot_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (fuelRPMCompesationWOTImage.BackgroundColor != Color.LimeGreen)
                {
                    fuelRPMCompesationLowImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationLowCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationHighCruiseImage.BackgroundColor = Color.Transparent;
                    fuelRPMCompesationWOTImage.BackgroundColor = Color.LimeGreen;

                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Hands off to the callback supplied when the page was built.
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the choice in GraphTuningModeIndex, the view model property the graph page
            // constructors read to preset their pickers.
            try
            {
                ((BaseViewModel)this.BindingContext).GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel currentView = (BaseViewModel)this.BindingContext;
                // 0 means hidden. Any other value counts as shown, so the next tap sets 0, and
                // showing always uses 175.
                if (currentView.GraphTuneOptionsSize == 0)
                {
                    // Show
                    currentView.GraphTuneOptionsSize = 175;
                }
                else
                {
                    // Hide
                    currentView.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
