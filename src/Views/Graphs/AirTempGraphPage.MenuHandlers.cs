/*
 * Handles taps and picker changes on a graph page. The timing and fueling images act as a two-way
 * toggle: the selected one has a LimeGreen background and the other is Transparent, and switching
 * the selection rebinds the graph. The remaining handlers forward the picker index or a
 * tune-options size to the BaseViewModel in BindingContext. Exceptions are reported to App Center
 * Crashes rather than rethrown.
 */
using MyApp.Services;
using MyApp.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Helpers;
using MyApp.Models;

namespace MyApp.Views.Graphs
{
    public partial class AirTempGraphPage : ContentPage
    {
        void timingImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Only a tap on the unselected (Transparent) image does anything, so tapping the
                // current selection again does not rebind the graph.
                if (timingImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.Transparent;
                    timingImage.BackgroundColor = Color.LimeGreen;
                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                // The error is recorded and swallowed, so the event handler never rethrows.
                Crashes.TrackError(ex);
            }
        }


        void fuelingImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                // This mirrors the timing handler with the roles of the two images swapped.
                if (fuelingImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.LimeGreen;
                    timingImage.BackgroundColor = Color.Transparent;
                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }


        void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If BindingContext is not a BaseViewModel, the cast throws InvalidCastException,
            // which is caught below.
            try
            {
                ((BaseViewModel)this.BindingContext).GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)this.BindingContext;

                // This toggles between 0 and 175. Any nonzero value, such as 120, is reset to 0 on
                // the next tap.
                if (vm.GraphTuneOptionsSize == 0)
                {
                    vm.GraphTuneOptionsSize = 175;
                }
                else
                {
                    vm.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

    }
}
