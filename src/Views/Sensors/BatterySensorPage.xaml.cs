/*
 * Shows and edits one device setting, a battery sensor mode of 0, 1 or 2, with two checkboxes and
 * a label on a Xamarin.Forms page. buildPage reads the connected device's limit and setup tables
 * to set which controls are checked, visible and enabled. The checkbox handlers send the new mode
 * through the injected three-byte write callback, store it in the shared setup table, and call the
 * menu-rebuild callback. A "ReloadPage" message, received only while the page is shown, rebuilds
 * the page. The width and height fields choose column sizes on the shared view model.
 */
using MyApp.Helpers;
using MyApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatterySensorPage : ContentPage
    {
        /// <summary>
        /// Last allocated size, compared in OnSizeAllocated so the layout is updated only when the
        /// size really changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Stays false while buildPage sets checkbox states. This stops the CheckedChanged handlers
        /// from writing to the device during that time.
        /// </summary>
        private bool loadCompleted;
        private Action FlashWriteCallback;
        /// <summary>
        /// Gets three bytes per write. The handlers pass fixed first and second bytes and the mode
        /// as the third.
        /// </summary>
        private Action<byte, byte, byte> ThreePartWriteCallback;
        private Action BuildMenuCallback;

        /// <summary>
        /// The callbacks are stored as given and called later without a null check. vm becomes the
        /// BindingContext, and UpdateLayout casts it back.
        /// </summary>
        public BatterySensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // Before the page is measured, both values read as the same unmeasured default. So
                // UpdateLayout's width > height test fails and the portrait column sizes apply
                // until OnSizeAllocated gives real sizes.
                width = Width;
                height = Height;
                BindingContext = vm;

                UpdateLayout();
                // buildPage is queued on the main thread, so the controls are set after the
                // constructor returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Subscribed while visible and removed in OnDisappearing, so only a shown page
                // reacts to "ReloadPage".
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the rebuild so that buildPage's own checkbox changes don't
                    // send writes.
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        buildPage();
                    });
                });
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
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

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Layout can be allocated several times at the same size. The view model changes
                // only on a real change.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                var viewModel = (BaseViewModel)BindingContext;
                // Landscape (e.g. 800x400) gives columns of 200/100 with start-aligned values.
                // Portrait or square (e.g. 400x800) gives 115/50, centred.
                if (width > height)
                {
                    viewModel.NameColumnWidth = 200;
                    viewModel.ValueColumnWidth = 100;
                    viewModel.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    viewModel.NameColumnWidth = 115;
                    viewModel.ValueColumnWidth = 50;
                    viewModel.ValueColumnHorizontalTextAlignment = "Center";
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        public void buildPage()
        {
            try
            {
                // Resets every control to a known state first. The branches below then change only
                // what differs.
                activeSensorsBatteryCheckBox.IsChecked = false;
                activeSensorsBatteryShowGraphCheckBox.IsChecked = false;
                activeSensorsBatteryCheckBox.IsVisible = true;
                activeSensorsBatteryCheckBox.IsEnabled = true;
                activeSensorsBatteryShowGraphCheckBox.IsEnabled = true;

                // The limit table pins the mode when Min equals Max. At 255 the main checkbox and
                // label are hidden. At 0 (next branch) the checkbox stays visible but disabled and
                // the graph option is hidden. Neither branch reads the setup mode or calls
                // SetBatterySensorLayout.
                if (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax && App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == 255)
                {
                    activeSensorsBatteryCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax && App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == 0)
                {
                    activeSensorsBatteryCheckBox.IsEnabled = false;
                    activeSensorsBatteryShowGraphCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else
                {
                    // Maps the current mode to checkbox states: 0 means inactive, 1 means active,
                    // and 2 means active with graph and the credit label shown. Any other value
                    // leaves the reset state.
                    switch (App.SharedConnectedDevice.SetupTableData.BatterySensorMode)
                    {
                        case 0:
                            activeSensorsBatteryCheckBox.IsChecked = false;
                            activeSensorsBatteryShowGraphCheckBox.IsChecked = false;
                            activeSensorsBatteryShowGraphCheckBox.IsVisible = false;
                            creditLabel.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsBatteryCheckBox.IsChecked = true;
                            activeSensorsBatteryShowGraphCheckBox.IsChecked = false;
                            activeSensorsBatteryShowGraphCheckBox.IsVisible = true;
                            creditLabel.IsVisible = false;
                            break;
                        case 2:
                            activeSensorsBatteryCheckBox.IsChecked = true;
                            activeSensorsBatteryShowGraphCheckBox.IsChecked = true;
                            activeSensorsBatteryShowGraphCheckBox.IsVisible = true;
                            creditLabel.IsVisible = true;
                            break;
                    }

                    // Min equal to Max with a value of 1 or 2 means the user can't change the
                    // mode. Both checkboxes are disabled, and the label shows only for 2.
                    if (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax)
                        switch (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin)
                        {
                            case 0:
                                activeSensorsBatteryCheckBox.IsEnabled = false;
                                activeSensorsBatteryShowGraphCheckBox.IsEnabled = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 1:
                                activeSensorsBatteryCheckBox.IsEnabled = false;
                                activeSensorsBatteryShowGraphCheckBox.IsEnabled = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 2:
                                activeSensorsBatteryCheckBox.IsEnabled = false;
                                activeSensorsBatteryShowGraphCheckBox.IsEnabled = false;
                                creditLabel.IsVisible = true;
                                break;
                        }

                    // Makes graph and label visibility match the checkbox states set above.
                    SetBatterySensorLayout();
                }

                // Set even on the 255 and 0 branches, so user changes after this point are
                // written.
                loadCompleted = true;
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            FlashWriteCallback();
        }

        /// <summary>
        /// Shows the graph checkbox only while the main checkbox is checked. The label shows only
        /// when both are checked.
        /// </summary>
        public void SetBatterySensorLayout()
        {
            try
            {
                if (activeSensorsBatteryCheckBox.IsChecked)
                {
                    activeSensorsBatteryShowGraphCheckBox.IsVisible = true;
                    creditLabel.IsVisible = activeSensorsBatteryShowGraphCheckBox.IsChecked;
                }
                else
                {
                    activeSensorsBatteryShowGraphCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Unchecking first clears the graph checkbox. If that box was checked, its handler writes
        /// mode 1 at once. The write of 0 comes after it, so the device and setup table end at 0.
        /// </summary>
        void activeSensorsBatteryCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (activeSensorsBatteryCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback((byte)230, (byte)22, 1);
                        App.SharedConnectedDevice.SetupTableData.BatterySensorMode = 1;
                    }
                    else
                    {
                        activeSensorsBatteryShowGraphCheckBox.IsChecked = false;
                        ThreePartWriteCallback((byte)230, (byte)22, 0);
                        App.SharedConnectedDevice.SetupTableData.BatterySensorMode = 0;
                    }
                    // Updates visibility for the new state, then lets the owner rebuild its menu
                    // from the changed mode.
                    SetBatterySensorLayout();
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

            }
        }

        /// <summary>
        /// Checked means mode 2 and unchecked means mode 1. This box is only visible while the main
        /// checkbox is checked.
        /// </summary>
        void activeSensorsBatteryShowGraphCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (activeSensorsBatteryShowGraphCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback((byte)230, (byte)22, 2);
                        App.SharedConnectedDevice.SetupTableData.BatterySensorMode = 2;
                        creditLabel.IsVisible = true;
                    }
                    else
                    {
                        // Also runs when the main handler clears this box. The main handler's
                        // later write of 0 then replaces this 1.
                        ThreePartWriteCallback((byte)230, (byte)22, 1);
                        App.SharedConnectedDevice.SetupTableData.BatterySensorMode = 1;
                        creditLabel.IsVisible = false;
                    }
                    // Called on both paths, so the menu tracks each mode change.
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
