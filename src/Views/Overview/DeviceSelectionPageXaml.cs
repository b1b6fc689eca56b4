/*
 * Blocks back-button navigation from this page by overriding the back-press handler so that it
 * reports each press as handled.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using MyApp.Services;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;

namespace MyApp.Views.Overview
{
    public partial class DeviceSelectionPage : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true tells Xamarin.Forms the press was handled, so the page stays on
                // the navigation stack instead of being popped.
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return true;
            }
        }
    }
}
