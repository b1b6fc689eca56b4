using System;
using Xamarin.Forms;

namespace MyApp.Views.Features
{
    // A setting's stepper as the feature pages bound it by the device's limit table: hidden when the device has no such
    // setting (limits 255/255), read-only when Min == Max, else bounded by the limits (divided by limitScale and rounded
    // where the limit table keeps another scale than the stepper).
    static class LimitedStepper
    {
        public static void Set(Stepper stepper, double min, double max, double value, double limitScale = 1)
        {
            if (min == 255 && max == 255)
            {
                stepper.IsVisible = false;
                return;
            }

            if (min == max)
            {
                stepper.IsEnabled = false;
            }
            else
            {
                stepper.Minimum = limitScale == 1 ? min : Math.Round(min / limitScale);
                stepper.Maximum = limitScale == 1 ? max : Math.Round(max / limitScale);
            }

            stepper.Value = value;
        }
    }
}
