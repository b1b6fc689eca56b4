/*
 * Stores the onboard map sensor checkbox state in the shared device setup table and sends it as
 * one byte through ThreePartWriteCallback.
 */
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    public partial class MapSensorPage : ContentPage
    {
        private void onboardMapSensorCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            { 
                // Until loadCompleted is true, toggles change neither the table nor the device.
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.OnboardMapSensor = e.Value;
                    // Convert.ToByte turns true into 1 and false into 0.
                    ThreePartWriteCallback.Invoke(230, 138, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.OnboardMapSensor));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
