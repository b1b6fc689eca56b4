/*
 * Shows engine limits from the shared device's setup table on steppers bounded by its limit table.
 * Each change is written back as a three-part write of 230, the register and the new byte.
 * loadCompleted stays false until buildPage finishes, and the ValueChanged handlers update the
 * setup table and write only while it is true. A ReloadPage message, subscribed only while the
 * page is shown, clears the flag and rebuilds the page. Column widths follow the page's
 * orientation.
 */
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using System;
using Xamarin.Forms;

namespace MyApp.Views.Features
{
    // The engine limits that MainPage's limit checks keep in range: RPM limit (84), limiter type (77),
    // RPM limit below 60 °C water (157), high temperature limit (69, °C + 40), RPM limit at high temperature (87)
    // and manifold pressure limit (68, bar * 10).
    public partial class EngineLimitsPage : ContentPage
    {
        /// <summary>
        /// Last size seen; OnSizeAllocated compares against it so UpdateLayout runs only when the
        /// size really changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// False while buildPage fills the steppers, so a ValueChanged raised then does not write
        /// back to the ECU.
        /// </summary>
        private bool loadCompleted = false;
        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;

        public EngineLimitsPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // Read before any layout has happened. If they are equal, the UpdateLayout call
                // below takes the portrait branch, since width > height is false.
                width = Width;
                height = Height;

                BindingContext = vm;
                UpdateLayout();

                // Queued on the main thread, so buildPage runs after the constructor returns and
                // reads App.SharedConnectedDevice at that later time.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Clearing loadCompleted before the rebuild keeps the values buildPage sets from
                // being written back as edits.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        buildPage();
                    });
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Pairs with the Subscribe in OnAppearing, so a page shown again holds a single
                // ReloadPage subscription and a hidden page does not rebuild.
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                var vm = (BaseViewModel)BindingContext;
                // Landscape when wider than tall. An 800 x 480 allocation gives name 200, value
                // 100, start-aligned; 480 x 800 or an equal size gives 115, 50, centred.
                if (width > height)
                {
                    vm.NameColumnWidth = 200;
                    vm.ValueColumnWidth = 100;
                    vm.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    vm.NameColumnWidth = 115;
                    vm.ValueColumnWidth = 50;
                    vm.ValueColumnHorizontalTextAlignment = "Center";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void buildPage()
        {
            try
            {
                var limits = App.SharedConnectedDevice.LimitTableData;
                var setup = App.SharedConnectedDevice.SetupTableData;

                // The limit table gives RPM, °C and bar; the ECU keeps RPM / 100, °C + 40 and bar * 10
                LimitedStepper.Set(rpmLimitNumericUpDown, limits.NormalRPMLimitMin, limits.NormalRPMLimitMax, setup.NormalRPMLimit * 100);
                LimitedStepper.Set(limiterTypeNumericUpDown, limits.LimiterTypeMin, limits.LimiterTypeMax, setup.LimiterType);
                LimitedStepper.Set(lowWaterTempRPMLimitNumericUpDown, limits.LowWaterTempRPMLimitMin, limits.LowWaterTempRPMLimitMax, setup.LowWaterTempRPMLimit * 100);
                LimitedStepper.Set(highTemperatureLimitNumericUpDown, limits.HighTemperatureLimitMin, limits.HighTemperatureLimitMax, setup.HighTemperatureLimit - 40);
                LimitedStepper.Set(highTemperatureRPMLimitNumericUpDown, limits.HighTemperatureRPMLimitMin, limits.HighTemperatureRPMLimitMax, setup.HighTemperatureRPMLimit * 100);
                // A stored ManifoldPressureLimit of 25 shows as 2.5; dividing by 10.0 keeps the
                // fraction that integer division would drop.
                LimitedStepper.Set(manifoldPressureLimitNumericUpDown, limits.ManifoldPressureLimitMin, limits.ManifoldPressureLimitMax, setup.ManifoldPressureLimit / 10.0);

                // Reached only after every Set call above has succeeded. If one throws, the catch
                // leaves loadCompleted false and no handler will write.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Passes the tap straight to the flash write callback given to the constructor.
            FlashWriteCallback();
        }

        private void rpmLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The stepper shows RPM and the ECU byte is RPM / 100. Convert.ToInt32 rounds
                    // to the nearest whole number, ties to even: 6550 gives 65.5 and is stored as
                    // 66, while 6450 is stored as 64.
                    App.SharedConnectedDevice.SetupTableData.NormalRPMLimit = Convert.ToInt32(rpmLimitNumericUpDown.Value / 100);
                    // Register 84 of table 230. Convert.ToByte throws OverflowException for
                    // results above 255 (from 25550 RPM, which rounds to 256); the catch records
                    // it and nothing is sent.
                    ThreePartWriteCallback(230, 84, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.NormalRPMLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void limiterTypeNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.LimiterType = Convert.ToInt16(limiterTypeNumericUpDown.Value);
                    // The limiter type goes to register 77 unscaled.
                    ThreePartWriteCallback(230, 77, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LimiterType));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void lowWaterTempRPMLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Same RPM / 100 rounding as the normal limit, sent to register 157.
                    App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit = Convert.ToInt32(lowWaterTempRPMLimitNumericUpDown.Value / 100);
                    ThreePartWriteCallback(230, 157, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void highTemperatureLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Adding 40 keeps the byte non-negative down to -40 °C: 100 °C is stored as
                    // 140. Anything below -40 °C or above 215 °C falls outside a byte, so
                    // Convert.ToByte throws.
                    App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit = Convert.ToInt32(highTemperatureLimitNumericUpDown.Value + 40);
                    ThreePartWriteCallback(230, 69, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void highTemperatureRPMLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // RPM / 100 as above, written to register 87.
                    App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit = Convert.ToInt32(highTemperatureRPMLimitNumericUpDown.Value / 100);
                    ThreePartWriteCallback(230, 87, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void manifoldPressureLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Bar times ten, rounded: 2.5 bar is stored as 25. 25.5 bar (255) is the
                    // highest value that fits the byte written to register 68.
                    App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit = Convert.ToInt32(manifoldPressureLimitNumericUpDown.Value * 10);
                    ThreePartWriteCallback(230, 68, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
