/*
 * Shows the view model passed to the constructor as its binding context and hands taps to a
 * caller-supplied callback, while its button swaps the view model's realtime error list for an
 * empty one; exceptions are reported to App Center instead of thrown.
 */
using MyApp.ViewModels;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorsPage : ContentPage
    {

        /// <summary>
        /// Assigned only after InitializeComponent succeeds.
        /// </summary>
        System.Action FlashWriteCallback;
                                public ErrorsPage(System.Action flashWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                BindingContext = vm;
                FlashWriteCallback = flashWriteCallback;

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }    
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }


        /// <summary>
        /// Replaces the list rather than emptying the existing instance.
        /// </summary>
        private void clearErrorsButton_Clicked(object sender, EventArgs e)
        {
            // clear the RealtimeErrorsList
            try
            {
                ((BaseViewModel)BindingContext).RealtimeErrorList = new System.Collections.Generic.List<Models.RealTimeError>();

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
