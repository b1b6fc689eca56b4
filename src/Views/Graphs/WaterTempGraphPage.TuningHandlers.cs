/*
 * Handles the page's taps for choosing which curve to tune, moving the tuning cursor, toggling
 * display options and flattening the selected curve. The LimeGreen background of the selection
 * images is the only record of which curve is chosen: SelectedLine reads it, and its result is the
 * chart series index handed to GraphTuning, with series 4 as the cursor and axis 1 as the Y axis.
 * Most handlers catch exceptions and report them through Crashes.TrackError instead of letting
 * them reach the UI.
 */
using System;
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    // The handlers WaterTempGraphPage.xaml wires, written after the sibling graph pages (WaterTempCompGraphPage, FuelLoadGraphPage).
    public partial class WaterTempGraphPage : ContentPage
    {
        /// <summary>
        /// Returns the series index of the highlighted curve, checking images in order so the first
        /// LimeGreen one wins; the start prime pulse image and the case where none is highlighted
        /// both fall through to 0.
        /// </summary>
        private int SelectedLine()
        {
            if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen)
            {
                return 1;
            }
            if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen)
            {
                return 2;
            }
            if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen)
            {
                return 3;
            }
            return 0;
        }

        private void SelectLine(Image selectedImage)
        {
            try
            {
                // Re-tapping the already highlighted image does nothing, so the graph is not
                // rebound needlessly.
                if (selectedImage.BackgroundColor != Color.LimeGreen)
                {
                    waterCompensationStartPrimePulseImage.BackgroundColor = Color.Transparent;
                    waterCompensationTPSAccelerationImage.BackgroundColor = Color.Transparent;
                    waterCompensationMAPAccelerationImage.BackgroundColor = Color.Transparent;
                    waterCompensationStartEnrichmentImage.BackgroundColor = Color.Transparent;
                    selectedImage.BackgroundColor = Color.LimeGreen;
                    // Rebinds after the highlight changes so the chart reflects the newly selected
                    // curve.
                    BindGraph();
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void waterCompensationStartPrimePulse_Tapped(object sender, EventArgs e)
        {
            SelectLine(waterCompensationStartPrimePulseImage);
        }

        private void waterCompensationTPSAcceleration_Tapped(object sender, EventArgs e)
        {
            SelectLine(waterCompensationTPSAccelerationImage);
        }

        private void waterCompensationMAPAcceleration_Tapped(object sender, EventArgs e)
        {
            SelectLine(waterCompensationMAPAccelerationImage);
        }

        private void waterCompensationStartEnrichment_Tapped(object sender, EventArgs e)
        {
            SelectLine(waterCompensationStartEnrichmentImage);
        }

        private void waterCompensationIncrementMode_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The current icon is identified by the image source's text; any source other than
                // the decrease icon switches to decrease, so the toggle always settles on one of
                // the two icons.
                if (waterCompensationIncrementModeImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    waterCompensationIncrementModeImage.Source = ImageSource.FromFile("icon_decimalincrease.png");
                }
                else
                {
                    waterCompensationIncrementModeImage.Source = ImageSource.FromFile("icon_decimaldecrease.png");
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            MoveAdjustmentPoint(-1);
        }

        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            MoveAdjustmentPoint(1);
        }

        private void MoveAdjustmentPoint(int step)
        {
            try
            {
                // MoveCursor returns false when the step would leave either end of the curve, e.g.
                // cursor on the first point with step -1 gives index -1, so the info label is only
                // refreshed when the cursor really moved.
                if (GraphTuning.MoveCursor(chart, SelectedLine(), 4, (NumericYAxis)chart.Axes[1], step))
                    SetGraphInfoLabel();
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void showHideImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // The button's background colour is the toggle state: Transparent turns all lines
                // on, any other colour turns them off.
                if (showHideImage.BackgroundColor == Color.Transparent)
                {
                    showHideImage.BackgroundColor = Color.LimeGreen;
                    vm.ShowAllGraphLines = true;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                    vm.ShowAllGraphLines = false;
                }
                BindGraph();
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Mode 4 with step 0 sets every point of the selected curve to the Y of the point
                // under the cursor; if no point shares the cursor's X the curve is left unchanged,
                // and the result is then written out.
                GraphTuning.Tune(chart, SelectedLine(), 4, 4, (NumericYAxis)chart.Axes[1], 0);
                SetGraphInfoLabel();
                await writeGraphData(this, EventArgs.Empty);
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picker reports -1 when nothing is selected, and that value is stored as is.
            try
            {
                ((BaseViewModel)BindingContext).GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // Toggles the options panel between hidden (0) and 175; any non-zero size
                // collapses it to 0.
                vm.GraphTuneOptionsSize = vm.GraphTuneOptionsSize == 0 ? 175 : 0;
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
    }
}
