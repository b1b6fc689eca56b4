/*
 * Handles taps and picker changes on the charge-voltage graph page. The timing and fueling images
 * work as a two-way toggle, with the selected one shown in lime green, and switching between them
 * rebinds the graph. The tuning-mode picker and the tune menu write their state into the page's
 * BaseViewModel binding context. Most handlers catch exceptions and report them to App Center
 * Crashes rather than letting them propagate.
 */
using System;
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    public partial class ChargeVoltageGraphPage : ContentPage
    {
        private void timingImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Checking for a transparent background makes a tap on the already selected image
                // do nothing, so BindGraph runs only when the selection actually changes.
                if (timingImage.BackgroundColor == Color.Transparent)
                {
                    fuelingImage.BackgroundColor = Color.Transparent;
                    timingImage.BackgroundColor = Color.LimeGreen;
                    BindGraph();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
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
                    BindGraph();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback.Invoke();
        }

        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A BindingContext that is not a BaseViewModel makes this cast throw, and the
                // catch below reports it.
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // SelectedIndex is -1 when nothing is selected, and that value is passed through
                // unchanged.
                vm.GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // Toggles the tune options between collapsed (0) and expanded (175); any other
                // nonzero value also collapses to 0.
                if (vm.GraphTuneOptionsSize == 0)
                {
                    vm.GraphTuneOptionsSize = 175;
                }
                else
                {
                    vm.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

    }
}
