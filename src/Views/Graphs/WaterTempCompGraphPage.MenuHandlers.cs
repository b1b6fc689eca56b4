/*
 * Handles the menu controls on the water-temperature compensation graph page. The timing and
 * fueling images work as a two-way toggle, with a LimeGreen background marking the selected one,
 * and switching the selection rebinds the graph. The picker and the tune menu write into the
 * BaseViewModel held in BindingContext. Exceptions in these handlers are reported to App Center
 * Crashes and not rethrown.
 */
using System;
using Xamarin.Forms;
using MyApp.ViewModels;
using MyApp.Views.Graphs;
using Microsoft.AppCenter.Crashes;


namespace MyApp.Views.Graphs
{
    public partial class WaterTempCompGraphPage : ContentPage
    {
        private void timingImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Only an unselected (transparent) image reacts, so tapping the image that is
                // already selected does not rebind the graph.
                if (timingImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.Transparent;
                    timingImage.BackgroundColor = Color.LimeGreen;
                    this.BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelingImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (fuelingImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.LimeGreen;
                    timingImage.BackgroundColor = Color.Transparent;
                    this.BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            this.FlashWriteCallback();
        }

        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If BindingContext is not a BaseViewModel, the cast throws; the error is tracked and
            // the index is not stored.
            try
            {
                ((BaseViewModel)this.BindingContext).GraphTuningModeIndex = this.tuningModePicker.SelectedIndex;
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
                BaseViewModel _vm = ((BaseViewModel)this.BindingContext);
                // The size doubles as an open/closed flag: 0 means collapsed and expands to 175,
                // and any nonzero value collapses to 0.
                if (_vm.GraphTuneOptionsSize == 0)
                {
                    _vm.GraphTuneOptionsSize = 175;
                }
                else
                {
                    _vm.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
