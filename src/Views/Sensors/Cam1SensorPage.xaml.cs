/*
 * Shows and edits one device setting, the Cam1 level input mode, as a checkbox (off or on) plus an
 * arrow button (falling or rising). The page is built from App.SharedConnectedDevice's limit and
 * setup tables, and each confirmed change goes out through the injected three-byte write callback
 * and is mirrored into the setup table. The loadCompleted and handleSelection flags keep control
 * events that the code raises itself from being treated as user edits. Layout sizes live on the
 * shared view model, and a "ReloadPage" message rebuilds the page while it is shown.
 */
using System;
using MyApp.Helpers;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cam1SensorPage : ContentPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated, so layout is recomputed only when a dimension
        /// changes.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Stays false until buildPage finishes, so checkbox and button events raised while the
        /// page sets up its own controls are ignored.
        /// </summary>
        private bool loadCompleted = false;

        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;
        private Action BuildMenuCallback;
        /// <summary>
        /// Cleared just before the checkbox is reverted in code after a Cancel, so the
        /// CheckedChanged event that the revert raises is skipped instead of asking again.
        /// </summary>
        private bool handleSelection = true;

        /// <summary>
        /// The callbacks are stored for later events, and the view model becomes the binding
        /// context before UpdateLayout, which casts and writes to it.
        /// </summary>
        public Cam1SensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // Read before any layout pass, so these hold the element's initial size. When
                // width is not greater than height, UpdateLayout takes the portrait branch.
                width = Width;
                height = Height;

                BindingContext = vm;
                UpdateLayout();

                // Building is posted to the main thread, so it runs after construction returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception exc)
            {
                // Errors here and in the other handlers are reported to App Center and swallowed,
                // so the page stays open in a partial state.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Each reload clears loadCompleted before the rebuild is posted, so control
                // changes made during the rebuild are not sent to the device.
                MessagingCenter.Subscribe<Object, object>(this, "ReloadPage", (sender, args) =>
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
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Pairs with the subscription in OnAppearing, so a hidden page does not rebuild on
                // "ReloadPage".
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Platforms can call this several times with the same size. Equal values skip the
                // view model update.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;

                    UpdateLayout();
                }
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Sets column widths and alignment on the shared view model for the bindings to pick up.
        /// Landscape, for example 800 by 480, gives 200 and 100 with start alignment. Portrait or
        /// square gives 115 and 50, centred.
        /// </summary>
        private void UpdateLayout()
        {
            try
            {
                BaseViewModel viewModel = (BaseViewModel)BindingContext;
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
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        public void buildPage()
        {
            try
            {
                // Each build starts from unchecked, visible and enabled. The branches below only
                // turn features off. The button's visibility is not reset here.
                activeSensorsCam1CheckBox.IsChecked = false;
                activeSensorsCam1CheckBox.IsVisible = true;
                activeSensorsCam1CheckBox.IsEnabled = true;
                activeSensorsCam1Button.IsEnabled = true;
                // A limit of 255 for both Min and Max hides the checkbox. The layout step is
                // skipped, so the button and label keep their earlier state.
                if (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == 255 && App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax == 255)
                {
                    activeSensorsCam1CheckBox.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax && App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == 0)
                {
                    activeSensorsCam1CheckBox.IsEnabled = false;
                    activeSensorsCam1Button.IsVisible = false;
                }
                else
                {
                    // Mode 0 means unchecked. Modes 1 and 2 both mean checked with the button
                    // shown. Any other value leaves the unchecked default.
                    switch (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode)
                    {
                        case 0:
                            activeSensorsCam1CheckBox.IsChecked = false;
                            activeSensorsCam1Button.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsCam1CheckBox.IsChecked = true;
                            activeSensorsCam1Button.IsVisible = true;
                            break;
                        case 2:
                            activeSensorsCam1CheckBox.IsChecked = true;
                            activeSensorsCam1Button.IsVisible = true;
                            break;
                    }

                    // When Min equals Max here (for example both 1 or both 2), the setting is
                    // shown but locked. Other equal values leave both controls enabled.
                    if (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin)
                        {
                            case 0:
                                activeSensorsCam1CheckBox.IsEnabled = false;
                                activeSensorsCam1Button.IsEnabled = false;
                                break;
                            case 1:
                                activeSensorsCam1CheckBox.IsEnabled = false;
                                activeSensorsCam1Button.IsEnabled = false;
                                break;
                            case 2:
                                activeSensorsCam1CheckBox.IsEnabled = false;
                                activeSensorsCam1Button.IsEnabled = false;
                                break;
                        }
                    }

                    // Runs last, so its visibility choice for the button overrides the switch
                    // above. For example, mode 5 hides the button.
                    SetCam1SensorLayout();
                }

                // Set only after the controls are initialised, which opens the event handlers to
                // user input.
                loadCompleted = true;
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            FlashWriteCallback();
        }

        /// <summary>
        /// Mode 1 shows the down arrow with the Falling label, and mode 2 the up arrow with Rising.
        /// Any other mode hides the button and clears the label.
        /// </summary>
        public void SetCam1SensorLayout()
        {
            try
            {
                switch (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode)
                {
                    case 1:
                        activeSensorsCam1Button.IsVisible = true;
                        activeSensorsCam1Button.Source = "icon_greenarrowdown.png";
                        activeSensorsCam1Label.Text = "Orientation - [Falling]";
                        break;
                    case 2:
                        activeSensorsCam1Button.IsVisible = true;
                        activeSensorsCam1Button.Source = "icon_greenarrowup.png";
                        activeSensorsCam1Label.Text = "Orientation - [Rising]";
                        break;
                    default:
                        activeSensorsCam1Button.IsVisible = false;
                        activeSensorsCam1Label.Text = "";
                        break;
                }
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Flips the orientation after the user confirms. Mode 1 sends and stores 2, and any other
        /// mode, including 0, sends and stores 1.
        /// </summary>
        private void activeSensorsCam1Button_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (handleSelection)
                    {
                        // The alert is awaited inside a posted delegate, so this handler returns
                        // at once and handleSelection is reset before the user answers.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel"))
                            {
                                if (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode == 1)
                                {
                                    // The third byte carries the new mode. The local setup table
                                    // is updated only after the callback has been called.
                                    ThreePartWriteCallback(230, 115, 2);
                                    App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode = 2;
                                }
                                else
                                {
                                    ThreePartWriteCallback(230, 115, 1);
                                    App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode = 1;
                                }
                            }
                            // Runs whether the user chose Ok or Cancel, so the arrow and label
                            // always match the stored mode.
                            SetCam1SensorLayout();
                        });
                    }
                    // Re-arms handling for the next event, even if this one was suppressed.
                    handleSelection = true;
                }
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// On Ok, checked stores mode 1 (falling) and unchecked stores mode 0. On Cancel, the
        /// checkbox is restored from the stored mode.
        /// </summary>
        private void activeSensorsCam1CheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (handleSelection)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel"))
                            {
                                // The checkbox has already toggled by the time the alert returns,
                                // so IsChecked is the new state the user asked for.
                                if (activeSensorsCam1CheckBox.IsChecked)
                                {
                                    ThreePartWriteCallback(230, 115, 1);
                                    App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode = 1;
                                }
                                else
                                {
                                    ThreePartWriteCallback(230, 115, 0);
                                    App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode = 0;
                                }
                            }
                            else
                            {
                                // Cleared before IsChecked is set back, because that assignment
                                // raises this handler again. The nested call sees false, skips the
                                // prompt, and sets the flag back to true.
                                handleSelection = false;
                                switch (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode)
                                {
                                    case 0:
                                        activeSensorsCam1CheckBox.IsChecked = false;
                                        activeSensorsCam1Button.IsVisible = false;
                                        break;
                                    case 1:
                                        activeSensorsCam1CheckBox.IsChecked = true;
                                        activeSensorsCam1Button.IsVisible = true;
                                        break;
                                    case 2:
                                        activeSensorsCam1CheckBox.IsChecked = true;
                                        activeSensorsCam1Button.IsVisible = true;
                                        break;
                                }
                            }

                            // Both paths refresh the arrow and label and then ask the owner to
                            // rebuild its menu, since the mode may have gone between 0 and
                            // nonzero.
                            SetCam1SensorLayout();
                            BuildMenuCallback();
                        });
                    }
                    handleSelection = true;
                }
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }
    }
}
