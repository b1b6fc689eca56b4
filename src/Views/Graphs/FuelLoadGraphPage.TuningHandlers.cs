/*
 * Handles taps that edit a fuel tuning chart in place. Each tuning handler picks its working
 * baseline from the fueling toggle's colour: series 1 when it is LimeGreen, otherwise series 0. It
 * then reads a vertical marker from series 7, whose first point's X selects the tuning column. The
 * up, down and flatten handlers change Y values in the baseline's own list, then refresh the info
 * label and await SendToFile, while the left and right handlers rebuild the marker at a
 * neighbouring baseline X. The split-fuel handler moves one of the lock lines in series 2 to 6,
 * stores a scaled value in the shared setup table and sends it through ThreePartWriteCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    public partial class FuelLoadGraphPage : ContentPage
    {
        public void SetGraphInfoLabel()
        {
            try
            {
                // The fueling toggle's background colour is the only state that selects the
                // baseline series, and the tuning handlers below repeat this check, so a change to
                // that convention must be made in each of them.
                var baseLineID = 0; //Map Graph
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    baseLineID = 1;
                } //Fuel Load Graph


                List<ChartDataPoint> baseLinePoints = (List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource; //Map Graph
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)(chart.Series[7].ItemsSource);

                // First takes the first baseline point at or to the right of the marker, so the
                // label still shows a point when the marker X falls between columns. Example: with
                // points at 0.5 and 1.0 and the marker at 0.7, the 1.0 point is shown. If no point
                // qualifies or the marker list is empty, the exception is reported and the label
                // keeps its old text.
                ChartDataPoint closestValue = baseLinePoints.First(x => x.X >= adjustmentPoints[0].X); //Map Graph

                // X is rounded to 2 places and Y to 1, so X 1.234 and Y 3.456 read as 1.23 Bar and
                // 3.5 milliseconds.
                infoLabel.Text = "Map: " + System.Math.Round(closestValue.X, 2) + " Bar; " +
                                 "Milliseconds: " + System.Math.Round(closestValue.Y, 1);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Raises the Y of the baseline points chosen by the tuning-mode picker by the current
        /// step, capping each at the Y axis maximum. The cast does not copy the list, so the
        /// series' data is already changed before the list is assigned back at the end.
        /// </summary>
        async void tuneUp_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var baseLineID = 0; //Map Graph
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    baseLineID = 1;
                } //Fuel Load Graph


                List<ChartDataPoint> baseLinePoints = (List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource; //Map Graph
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)(chart.Series[7].ItemsSource);
                // The point selection below uses exact double equality against this X. It matches
                // because the left and right handlers copy the marker X straight from a baseline
                // point.
                double adjustPointX = adjustmentPoints[0].X;

                NumericYAxis verticalAxis = (NumericYAxis)chart.Axes[1];
                double MAX = verticalAxis.MaximumValue;
                double increment = 1;
                // The step is read from the increment icon rather than from a field: the decrease
                // icon gives 0.1 and any other source gives 1. The comparison depends on the text
                // that the image source's ToString yields, so renaming the icon file changes the
                // step.
                if (incrementModeImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    increment = 0.1;
                }


                // A picker index outside 0 to 4, including -1 when nothing is selected, matches no
                // case. No point changes, but the label update and SendToFile still run.
                var tuningMode = tuningModePicker.SelectedIndex;
                switch (tuningMode)
                {
                    case 0: //Single Point Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X == adjustPointX)
                            {
                                // The value is capped rather than the step rejected. Example: with
                                // Y at 9.5, a step of 1 and a maximum of 10, the sum 10.5 is over
                                // the limit, so Y becomes 10.
                                if (point.Y + increment <= MAX) { point.Y = point.Y + increment; }
                                else { point.Y = MAX; }

                                // Only the first point at the marker X changes; the break ends the
                                // scan there.
                                break;
                            }
                        }

                        break;
                    case 1: //All Points Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.Y + increment <= MAX) { point.Y = point.Y + increment; }
                            else { point.Y = MAX; }
                        }


                        break;
                    case 2: //Lower Points Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            // Both Lower and Upper include the marker column itself, so both modes
                            // also change the selected point.
                            if (point.X <= adjustPointX)
                            {
                                if (point.Y + increment <= MAX) { point.Y = point.Y + increment; }
                                else { point.Y = MAX; }
                            }
                        }


                        break;
                    case 3: //Upper Points Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X >= adjustPointX)
                            {
                                if (point.Y + increment <= MAX) { point.Y = point.Y + increment; }
                                else { point.Y = MAX; }
                            }
                        }

                        break;
                    // Flatten ignores the step and the axis limits: every baseline point takes the
                    // Y of the point under the marker. If no point has exactly that X, nothing
                    // changes.
                    case 4: //Flatten Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X == adjustPointX)
                            {
                                foreach (ChartDataPoint point1 in baseLinePoints)
                                {
                                    // The outer point belongs to the same list, so it is assigned
                                    // its own value, and the value being copied stays the same for
                                    // the whole loop.
                                    point1.Y = point.Y;
                                }

                                break;
                            }
                        }

                        break;
                }

                // The edited list is assigned back before the label refresh and the save, so both
                // see the new Y values.
                chart.Series[baseLineID].ItemsSource = baseLinePoints;
                SetGraphInfoLabel();
                // The await sits inside the try, so a failing save is still caught and reported
                // even though the handler is async void.
                await SendToFile();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Mirrors tuneUp_Tapped with the same baseline, marker, step and modes, but it subtracts
        /// the step and floors each point at the Y axis minimum. Example: Y 0.05 with a step of 0.1
        /// and a minimum of 0 ends at 0.
        /// </summary>
        async void tuneDown_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var baseLineID = 0; //Map Graph
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    baseLineID = 1;
                } //Fuel Load Graph


                List<ChartDataPoint> baseLinePoints = (List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource; //Map Graph
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)(chart.Series[7].ItemsSource);
                double adjustPointX = adjustmentPoints[0].X;

                NumericYAxis verticalAxis = (NumericYAxis)chart.Axes[1];
                double MIN = verticalAxis.MinimumValue;
                double increment = 1;
                if (incrementModeImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    increment = 0.1;
                }


                var tuningMode = tuningModePicker.SelectedIndex;
                switch (tuningMode)
                {
                    case 0: //Single Point Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X == adjustPointX)
                            {
                                if (point.Y - increment >= MIN) { point.Y = point.Y - increment; }
                                else { point.Y = MIN; }

                                break;
                            }
                        }

                        break;
                    case 1: //All Points Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.Y - increment >= MIN) { point.Y = point.Y - increment; }
                            else { point.Y = MIN; }
                        }


                        break;
                    case 2: //Lower Points Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X <= adjustPointX)
                            {
                                if (point.Y - increment >= MIN) { point.Y = point.Y - increment; }
                                else { point.Y = MIN; }
                            }
                        }


                        break;
                    case 3: //Upper Points Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X >= adjustPointX)
                            {
                                if (point.Y - increment >= MIN) { point.Y = point.Y - increment; }
                                else { point.Y = MIN; }
                            }
                        }

                        break;
                    // Flatten here does exactly what it does in tuneUp_Tapped; the direction of
                    // the tap makes no difference.
                    case 4: //Flatten Mode
                        foreach (ChartDataPoint point in baseLinePoints)
                        {
                            if (point.X == adjustPointX)
                            {
                                foreach (ChartDataPoint point1 in baseLinePoints)
                                {
                                    point1.Y = point.Y;
                                }

                                break;
                            }
                        }

                        break;
                }

                chart.Series[baseLineID].ItemsSource = baseLinePoints;
                SetGraphInfoLabel();
                await SendToFile();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Moves the marker one baseline column left by replacing series 7 with a new two-point
        /// vertical line at the previous point's X, spanning the Y axis from minimum to maximum.
        /// Baseline values are not touched and nothing is saved.
        /// </summary>
        void tuneLeft_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var baseLineID = 0; //Map Graph
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    baseLineID = 1;
                } //Fuel Load Graph

                List<ChartDataPoint> newAdjustmentPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> baseLinePoints = (List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource; //Map Graph
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)(chart.Series[7].ItemsSource);

                // Find returns null when no baseline X equals the marker X exactly. IndexOf then
                // gives -1, and the guard below leaves the marker where it is.
                ChartDataPoint selectedPoint = baseLinePoints.Find(p => p.X == adjustmentPoints[0].X);

                int tempIndex = baseLinePoints.IndexOf(selectedPoint);
                // Index 0 is the leftmost column, so the marker stays there. Example: a marker on
                // index 3 moves to the X of index 2.
                if (tempIndex >= 1)
                {
                    newAdjustmentPoints.Add(new ChartDataPoint(baseLinePoints[tempIndex - 1].X,
                        ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    newAdjustmentPoints.Add(new ChartDataPoint(baseLinePoints[tempIndex - 1].X,
                        ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    // A fresh list replaces the marker series, and the label is refreshed
                    // afterwards so that it reads the new marker X.
                    chart.Series[7].ItemsSource = newAdjustmentPoints;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Moves the marker one baseline column right, in the same way tuneLeft_Tapped moves it
        /// left.
        /// </summary>
        void tuneRight_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var baseLineID = 0; //Map Graph
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    baseLineID = 1;
                } //Fuel Load Graph

                List<ChartDataPoint> newAdjustmentPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> baseLinePoints = (List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource; //Map Graph
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)(chart.Series[7].ItemsSource);

                ChartDataPoint selectedPoint = baseLinePoints.Find(p => p.X == adjustmentPoints[0].X);

                int tempIndex = baseLinePoints.IndexOf(selectedPoint);
                // The last index fails this check, so the marker stops at the rightmost column. If
                // the marker X matched no point, tempIndex is -1 and the marker jumps to index 0.
                // An empty baseline gives -1 < -1, which is false, so nothing moves.
                if (tempIndex < baseLinePoints.Count - 1)
                {
                    newAdjustmentPoints.Add(new ChartDataPoint(baseLinePoints[tempIndex + 1].X,
                        ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    newAdjustmentPoints.Add(new ChartDataPoint(baseLinePoints[tempIndex + 1].X,
                        ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    chart.Series[7].ItemsSource = newAdjustmentPoints;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// The button's background colour serves as the on/off state: Transparent means off, and a
        /// tap while it shows any other colour turns it off. The view model's ShowAllGraphLines is
        /// set to match, and BindGraph rebinds the chart after either change.
        /// </summary>
        void showHideImage_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var viewModel = (ViewModels.BaseViewModel)BindingContext;

                if (showHideImage.BackgroundColor == Color.Transparent)
                {
                    showHideImage.BackgroundColor = Color.LimeGreen;
                    viewModel.ShowAllGraphLines = true;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                    viewModel.ShowAllGraphLines = false;
                }

                BindGraph();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Does the same work as Flatten mode, whatever mode the picker shows: every baseline point
        /// takes the Y of the point under the marker. The list is then assigned back, the label
        /// refreshed and SendToFile awaited.
        /// </summary>
        async void initialiseGraph_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var baseLineID = 0; //Map Graph
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    baseLineID = 1;
                } //Fuel Load Graph

                List<ChartDataPoint> baseLinePoints = (List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource; //Map Graph

                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)(chart.Series[7].ItemsSource);
                double adjustPointX = adjustmentPoints[0].X;

                foreach (ChartDataPoint point in baseLinePoints)
                {
                    if (point.X == adjustPointX)
                    {
                        foreach (ChartDataPoint point1 in baseLinePoints)
                        {
                            point1.Y = point.Y;
                        }

                        break;
                    }
                }

                chart.Series[baseLineID].ItemsSource = baseLinePoints;
                SetGraphInfoLabel();
                await SendToFile();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// The micro and fueling toggles act as a pair of radio buttons through their background
        /// colours. This tap only acts when the micro toggle is Transparent. It then clears the
        /// fueling toggle, which sends the tuning handlers back to baseline series 0, and rebinds
        /// the chart.
        /// </summary>
        void microImage_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (microImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.Transparent;
                    microImage.BackgroundColor = Color.LimeGreen;
                    BindGraph();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Selecting the fueling toggle turns it LimeGreen, which makes the tuning handlers use
        /// baseline series 1. Tapping it again while it is selected does nothing.
        /// </summary>
        void fuelingImage_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (fuelingImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.LimeGreen;
                    microImage.BackgroundColor = Color.Transparent;
                    BindGraph();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// The icon shown is the step state that tuneUp_Tapped and tuneDown_Tapped read. While the
        /// decrease icon is shown a step is 0.1, and this tap changes the step to 1; the next tap
        /// switches it back.
        /// </summary>
        void incrementMode_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (incrementModeImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    incrementModeImage.Source = ImageSource.FromFile("icon_decimalincrease.png");
                }
                else
                {
                    incrementModeImage.Source = ImageSource.FromFile("icon_decimaldecrease.png");
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Moves one split-fuel lock line left. Picker indexes 0 to 4 select series 2 to 6, and
        /// each line is redrawn as a two-point vertical line from Y 0 to 20.
        /// </summary>
        void tuneSplitFuelLeft_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Set baseline via microgrid or fuelgrid
                int baseLineID = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen) { baseLineID = 1; }

                // The step starts as the X axis interval and is replaced by the spacing of the
                // first two baseline points whenever the baseline has points. A quarter of that
                // spacing is used, so baseline X values 0 and 0.5 give a step of 0.125.
                double tunePointLockIncrement = ((NumericXAxis)chart.Axes[0]).Interval;
                if (((List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource).Count > 0)
                {
                    tunePointLockIncrement = ((List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource)[1].X - ((List<ChartDataPoint>)chart.Series[baseLineID].ItemsSource)[0].X;
                }
                tunePointLockIncrement /= 4;


                double firstXValue = 0;
                double secondXValue = 0;
                double thirdXValue = 0;
                double fourthXValue = 0;
                double fifthXValue = 0;


                List<ChartDataPoint> allLinesLockPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> lockLinePoints = new List<ChartDataPoint>();
                // A picker index outside 0 to 4 matches no case, so no line moves and nothing is
                // stored or sent.
                switch (splitFuelPicker.SelectedIndex)
                {
                    case 0:
                        firstXValue = ((List<ChartDataPoint>)chart.Series[2].ItemsSource)[0].X;
                        // The first line cannot pass the X axis minimum: a move that would land on
                        // or below it snaps the line to the minimum.
                        if ((firstXValue - tunePointLockIncrement) >
                            ((NumericXAxis)chart.Axes[0]).MinimumValue)
                        {
                            firstXValue -= tunePointLockIncrement;
                        }
                        else
                        {
                            firstXValue = ((NumericXAxis)chart.Axes[0]).MinimumValue;
                        }


                        allLinesLockPoints.Add(new ChartDataPoint(firstXValue, 0));
                        allLinesLockPoints.Add(new ChartDataPoint(firstXValue, 20));
                        chart.Series[2].ItemsSource = allLinesLockPoints;
                        
                        // The stored value is X × 255 ÷ MapScale × 10, rounded in decimal
                        // arithmetic, where Math.Round rounds halves to even. Example: X 0.5 with
                        // MapScale 25.5 gives 5, then 50. A MapScale of 0 throws after the line
                        // has already moved, so nothing is stored or sent.
                        App.SharedConnectedDevice.SetupTableData.FirstSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(firstXValue) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        // The first two bytes are fixed for each line and the scaled value goes
                        // third; each case differs only in its second byte.
                        ThreePartWriteCallback((byte) 230, (byte) 93,
                            (byte) App.SharedConnectedDevice.SetupTableData.FirstSplitFuel);
                        break;
                    case 1:
                        secondXValue = ((List<ChartDataPoint>)chart.Series[3].ItemsSource)[0].X;
                        firstXValue = ((List<ChartDataPoint>)chart.Series[2].ItemsSource)[0].X;
                        // Lines after the first are floored at the current X of the line before
                        // them, which keeps all five in left-to-right order. Example: with the
                        // second line at 1.0, the first at 0.9 and a step of 0.125, the move to
                        // 0.875 is refused and the second line lands on 0.9.
                        if ((secondXValue - tunePointLockIncrement) > firstXValue)
                        {
                            secondXValue -= tunePointLockIncrement;
                        }
                        else
                        {
                            secondXValue = firstXValue;
                        }

                        allLinesLockPoints.Add(new ChartDataPoint(secondXValue, 0));
                        allLinesLockPoints.Add(new ChartDataPoint(secondXValue, 20));
                        chart.Series[3].ItemsSource = allLinesLockPoints;

                        // Same scaling and write as the first line, using this line's setup-table
                        // field.
                        App.SharedConnectedDevice.SetupTableData.SecondSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(secondXValue) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback((byte) 230, (byte) 40,
                            (byte) App.SharedConnectedDevice.SetupTableData.SecondSplitFuel);
                        break;
                    case 2:
                        thirdXValue = ((List<ChartDataPoint>)chart.Series[4].ItemsSource)[0].X;
                        secondXValue = ((List<ChartDataPoint>)chart.Series[3].ItemsSource)[0].X;
                        if ((thirdXValue - tunePointLockIncrement) > secondXValue)
                        {
                            thirdXValue -= tunePointLockIncrement;
                        }
                        else
                        {
                            thirdXValue = secondXValue;
                        }

                        allLinesLockPoints.Add(new ChartDataPoint(thirdXValue, 0));
                        allLinesLockPoints.Add(new ChartDataPoint(thirdXValue, 20));
                        chart.Series[4].ItemsSource = allLinesLockPoints;

                        App.SharedConnectedDevice.SetupTableData.ThirdSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(thirdXValue) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback((byte) 230, (byte) 57,
                            (byte) App.SharedConnectedDevice.SetupTableData.ThirdSplitFuel);
                        break;
                    case 3:
                        fourthXValue = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;
                        thirdXValue = ((List<ChartDataPoint>)chart.Series[4].ItemsSource)[0].X;
                        if ((fourthXValue - tunePointLockIncrement) > thirdXValue)
                        {
                            fourthXValue -= tunePointLockIncrement;
                        }
                        else
                        {
                            fourthXValue = thirdXValue;
                        }

                        allLinesLockPoints.Add(new ChartDataPoint(fourthXValue, 0));
                        allLinesLockPoints.Add(new ChartDataPoint(fourthXValue, 20));
                        chart.Series[5].ItemsSource = allLinesLockPoints;

                        App.SharedConnectedDevice.SetupTableData.FourthSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(fourthXValue) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback((byte) 230, (byte) 41,
                            (byte) App.SharedConnectedDevice.SetupTableData.FourthSplitFuel);
                        break;
                    case 4:
                        // The fifth line is floored at the fourth line, in the same way as the
                        // others.
                        fifthXValue = ((List<ChartDataPoint>)chart.Series[6].ItemsSource)[0].X;
                        fourthXValue = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;
                        if ((fifthXValue - tunePointLockIncrement) > fourthXValue)
                        {
                            fifthXValue -= tunePointLockIncrement;
                        }
                        else
                        {
                            fifthXValue = fourthXValue;
                        }

                        allLinesLockPoints.Add(new ChartDataPoint(fifthXValue, 0));
                        allLinesLockPoints.Add(new ChartDataPoint(fifthXValue, 20));
                        chart.Series[6].ItemsSource = allLinesLockPoints;

                        App.SharedConnectedDevice.SetupTableData.FifthSplitFuel = Convert.ToInt32(Math.Round(Convert.ToDecimal(Convert.ToDecimal(fifthXValue) * Convert.ToDecimal(255) / Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale)) * 10, 0));
                        ThreePartWriteCallback((byte) 230, (byte) 96,
                            (byte) App.SharedConnectedDevice.SetupTableData.FifthSplitFuel);
                        break;
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }
    }
}
