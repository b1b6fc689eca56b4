/*
 * Edits a connected device's lambda settings through a set of numeric up-down controls. Each
 * control takes its range from the shared device's limit table and its value from its setup table.
 * The constructor stores two write callbacks and the view model, then queues buildPage on the main
 * thread. buildPage sets each control's visibility, range and value, then raises loadCompleted.
 * Each ValueChanged handler converts the control's value back to the stored unit, writes it into
 * the setup table and sends it through the three-byte callback, but only after loadCompleted is
 * true. A "ReloadPage" message, heard only while the page is shown, clears the flag and rebuilds
 * the page, and size changes switch the view model's column layout between landscape and portrait
 * values.
 */
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LambdaControlPage : ContentPage
    {
        /// <summary>
        /// Last size seen by this page, kept so OnSizeAllocated can recompute layout values only
        /// when the size actually changes.
        /// </summary>
        private double width = 0;
        private double height = 0;
        /// <summary>
        /// Guards every ValueChanged handler: while false, value changes are neither stored in the
        /// setup table nor sent, including those buildPage causes when it assigns Value. It stays
        /// false if buildPage throws before its last step.
        /// </summary>
        private bool loadCompleted = false;
        /// <summary>
        /// Invoked directly by flashWrite_Tapped with no arguments.
        /// </summary>
        private Action FlashWriteCallback;
        /// <summary>
        /// Takes three bytes per setting; every handler here passes 230 first, a byte that differs
        /// per setting second, and the converted setting value third.
        /// </summary>
        private Action<byte, byte, byte> ThreePartWriteCallback;
        public LambdaControlPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, ViewModels.BaseViewModel vm)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // Copies the page's current Width and Height so UpdateLayout has a size to compare
                // before the first OnSizeAllocated call arrives.
                width = Width;
                height = Height;

                // BindingContext has to be assigned before UpdateLayout, because UpdateLayout
                // casts it to BaseViewModel to set the column values.
                BindingContext = vm;
                UpdateLayout();

                // buildPage is queued rather than called here, so it runs on the UI thread after
                // the constructor has returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                // As in every catch on this page, the exception is reported to App Center and
                // swallowed, so the page still opens.
                Crashes.TrackError(ex);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Subscribed here and removed in OnDisappearing, so a reload message sent while
                // the page is hidden has no effect on it.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before rebuilding so the Value assignments made during the rebuild
                    // are not echoed back to the device as writes.
                    loadCompleted = false;
                    // The message may be sent from any thread, and control updates are marshalled
                    // to the main thread.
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

                // Layout passes that report the same size leave the view model untouched; only a
                // real change triggers UpdateLayout.
                if (this.width != width ||
                    this.height != height)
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
                var vm = (ViewModels.BaseViewModel)BindingContext;
                // Landscape when wider than tall. For example, 800×400 sets name 200, value 100
                // and "Start", while 400×800 sets 115, 50 and "Center". Equal sizes also take the
                // portrait branch.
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
        /// <summary>
        /// Uses the same pattern for every setting. When both limits read 255 the control is
        /// hidden. When min equals max the control shows the value but is disabled and its range is
        /// left as it was. Otherwise min and max become its range.
        /// </summary>
        public void buildPage()
        {
            try
            {
                if ((App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax == 255))
                    lambdaTargetVoltsNumericUpDown.IsVisible = false;
                else
                {
                    // Setting Value raises ValueChanged, which loadCompleted keeps from writing
                    // anything.
                    lambdaTargetVoltsNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts;
                    if (App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin == App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax)
                        lambdaTargetVoltsNumericUpDown.IsEnabled = false;
                    else
                    {
                        lambdaTargetVoltsNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin;
                        lambdaTargetVoltsNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax;
                    }
                }

                if ((App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax == 255))
                    lambdaStartupDelayNumericUpDown.IsVisible = false;
                else
                {
                    lambdaStartupDelayNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds;
                    if (App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin == App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax)
                        lambdaStartupDelayNumericUpDown.IsEnabled = false;
                    else
                    {
                        lambdaStartupDelayNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin;
                        lambdaStartupDelayNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax;
                    }
                }

                if ((App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax == 255))
                    lambdaControlPercentageNumericUpDown.IsVisible = false;
                else
                {
                    lambdaControlPercentageNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage;
                    if (App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin == App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax)
                        lambdaControlPercentageNumericUpDown.IsEnabled = false;
                    else
                    {
                        lambdaControlPercentageNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin;
                        lambdaControlPercentageNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax;
                    }
                }

                if ((App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax == 255))
                    lambdaNoSamplesNumericUpDown.IsVisible = false;
                else
                {
                    lambdaNoSamplesNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples;
                    if (App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin == App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax)
                        lambdaNoSamplesNumericUpDown.IsEnabled = false;
                    else
                    {
                        lambdaNoSamplesNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin;
                        lambdaNoSamplesNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax;
                    }
                }

                if ((App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax == 255))
                    lambdaLowRPMLimitNumericUpDown.IsVisible = false;
                else
                {
                    // RPM limits are shown times 100, so a stored 15 appears as 1500. The write
                    // handler divides by 100 again.
                    lambdaLowRPMLimitNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit * 100;
                    if (App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin == App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax)
                        lambdaLowRPMLimitNumericUpDown.IsEnabled = false;
                    else
                    {
                        lambdaLowRPMLimitNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin;
                        lambdaLowRPMLimitNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax;
                    }
                }

                if ((App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax == 255))
                    lambdaHighRPMLimitNumericUpDown.IsVisible = false;
                else
                {
                    // Same scaling as the low RPM limit: a stored 40 shows as 4000.
                    lambdaHighRPMLimitNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit * 100;
                    if (App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin == App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax)
                        lambdaHighRPMLimitNumericUpDown.IsEnabled = false;
                    else
                    {
                        lambdaHighRPMLimitNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin;
                        lambdaHighRPMLimitNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax;
                    }
                }

                if ((App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin == 255) && (App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax == 255))
                    lambdaHighVacuumLimitNumericUpDown.IsVisible = false;
                else
                {
                    // Fuel pressure mode 3 shows this limit as a percentage of 255. A stored 128
                    // shows as 128 / 2.55 ≈ 50.2, which the label formats as "50%". The range
                    // limits are rounded to whole numbers, and the step is 1.
                    if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode == 3)
                    {
                        lambdaHighVacuumLimitNumericUpDown.Minimum = Math.Round(App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin / 2.55);
                        lambdaHighVacuumLimitNumericUpDown.Maximum = Math.Round(App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax / 2.55);
                        lambdaHighVacuumLimitInfoLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));
                        lambdaHighVacuumLimitNumericUpDown.Increment = (double)1;
                        lambdaHighVacuumLimitNumericUpDown.Value = Convert.ToDouble(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit / 2.55));
                    }
                    else
                    {
                        // Other modes show the limit in bar as stored / 100 × 2, so a stored 75
                        // shows as 1.50. The 0.02 step matches exactly one stored unit.
                        lambdaHighVacuumLimitInfoLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F2} Bar"));
                        lambdaHighVacuumLimitNumericUpDown.Increment = 0.02;
                        lambdaHighVacuumLimitNumericUpDown.Value = Convert.ToDouble(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit) / 100 * 2);
                    }
                    // The range is set again here in the unit chosen above, so the bar case also
                    // gets limits scaled by / 100 × 2. For example, a limit of 100 becomes 2.00.
                    if (App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin == App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax)
                        lambdaHighVacuumLimitNumericUpDown.IsEnabled = false;
                    else
                    {
                        if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode == 3)
                        {
                            lambdaHighVacuumLimitNumericUpDown.Minimum = Math.Round(App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin / 2.55);
                            lambdaHighVacuumLimitNumericUpDown.Maximum = Math.Round(App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax / 2.55);
                        }
                        else
                        {
                            lambdaHighVacuumLimitNumericUpDown.Minimum = Convert.ToDouble(App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin) / 100 * 2;
                            lambdaHighVacuumLimitNumericUpDown.Maximum = Convert.ToDouble(App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax) / 100 * 2;
                        }
                    }
                }
                // Reached only if every step above succeeded; from here on, user edits are stored
                // and sent.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Passes the tap straight to the callback given at construction; no data from this
            // page goes with it.
            FlashWriteCallback();
        }
        private void lambdaTargetVoltsNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even.
                // Convert.ToByte throws OverflowException for values outside 0–255, and the catch
                // below swallows it. In that case nothing is sent, although the setup table has
                // already been updated.
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts = Convert.ToInt32(lambdaTargetVoltsNumericUpDown.Value);
                    ThreePartWriteCallback(230, 10, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts));
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void lambdaStartupDelayNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds = Convert.ToInt32(lambdaStartupDelayNumericUpDown.Value);
                    // Second byte 70 identifies the startup delay. The value is sent unscaled, so
                    // 5 seconds goes out as 5.
                    ThreePartWriteCallback(230, 70, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds));
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void lambdaControlPercentageNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage = Convert.ToInt32(lambdaControlPercentageNumericUpDown.Value);
                    // Second byte 11; the percentage is stored and sent exactly as shown.
                    ThreePartWriteCallback(230, 11, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage));
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void lambdaNoSamplesNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples = Convert.ToInt32(lambdaNoSamplesNumericUpDown.Value);
                    // Second byte 12; the sample count is stored and sent exactly as shown.
                    ThreePartWriteCallback(230, 12, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples));
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void lambdaLowRPMLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Divides by 100 to undo the display scaling: 1549 becomes 15.49, which rounds
                    // to 15 and is sent as 15.
                    App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit = Convert.ToInt32(lambdaLowRPMLimitNumericUpDown.Value / 100);
                    ThreePartWriteCallback(230, 18, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit));
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void lambdaHighRPMLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Same reversal as the low limit, sent with second byte 106: 4000 shown
                    // becomes 40 stored.
                    App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit = Convert.ToInt32(lambdaHighRPMLimitNumericUpDown.Value / 100);
                    ThreePartWriteCallback(230, 106, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit));
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void lambdaHighVacuumLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The mode is read again at write time, so the conversion matches whichever
                    // unit buildPage last applied. If the mode changes without a rebuild, the two
                    // no longer match.
                    if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode == 3)
                    {
                        // Reverses the percent display: 50.2 × 2.55 ≈ 128, and stepping up to 51
                        // gives 130.05, which is stored and sent as 130. A value above 100 would
                        // give more than 255 and fail in ToByte.
                        App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit = Convert.ToInt32(lambdaHighVacuumLimitNumericUpDown.Value * 2.55);
                        ThreePartWriteCallback(230, 19, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit));
                    }
                    else
                    {
                        // Reverses the bar display: 1.50 × 100 / 2 = 75. Both modes use the same
                        // second byte, 19; only the scaling differs.
                        App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit = Convert.ToInt32(Convert.ToDouble((lambdaHighVacuumLimitNumericUpDown.Value * 100) / 2));
                        ThreePartWriteCallback(230, 19, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit));
                    }
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
