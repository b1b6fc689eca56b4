/*
 * Shows and edits the Cam2 level-input mode of the connected device. A checkbox turns the input on
 * or off, and an arrow button switches its orientation between falling (mode 1) and rising (mode
 * 2). buildPage reads the device's limit and setup tables to set whether the controls are checked,
 * enabled and visible, and SetCam2SensorLayout then sets the arrow icon and label from the stored
 * mode. Each user change first shows a warning dialog; on OK the new mode goes out through the
 * caller's three-byte write callback and is stored in the shared setup table. The loadCompleted
 * and handleSelection flags stop control changes made by the code itself from being treated as
 * user edits.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using MyApp.Helpers;
using MyApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cam2SensorPage : ContentPage
    {
        /// <summary>
        /// Last size used for the column layout; OnSizeAllocated compares against it so the view
        /// model is only touched when the size really changes.
        /// </summary>
        private double width = 0;
        private double height = 0;
        private readonly Action FlashWriteCallback;
        private readonly Action<byte, byte, byte> ThreePartWriteCallback;
        private readonly Action BuildMenuCallback;
        /// <summary>
        /// False until buildPage finishes; while false the checkbox and button handlers do nothing,
        /// so IsChecked changes made during a build aren't taken as user edits.
        /// </summary>
        private bool loadCompleted = false;
        /// <summary>
        /// Set to false only while the Cancel path reverts the checkbox, so the CheckedChanged
        /// event raised by that revert skips the warning; each handler sets it back to true.
        /// </summary>
        private bool handleSelection = true;

        public Cam2SensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;
                // Read in the constructor, before the page has been laid out; OnSizeAllocated
                // replaces these once the real size arrives.
                width = this.Width;
                height = this.Height;
                BindingContext = vm;
                // Must come after the BindingContext assignment, because UpdateLayout casts
                // BindingContext to BaseViewModel.
                UpdateLayout();

                // The build is queued on the main thread instead of running inline, and
                // loadCompleted stays false until it has run.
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
                // Any sender can post "ReloadPage" to rebuild the controls from the current device
                // tables while the page is shown.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared at once, before the queued rebuild runs, so control changes in the
                    // meantime and during buildPage are ignored by the handlers.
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
                // Pairs with the subscription in OnAppearing, so a hidden page no longer rebuilds
                // on "ReloadPage".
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
            
                // Only a real size change updates the columns; for example, repeated calls with
                // 800x400 after the first one change nothing.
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
                // Landscape means wider than tall: 800x400 gives columns of 200 and 100 with
                // start-aligned values, while 400x800 or a square size gives 115 and 50, centred.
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
                // Reset to unchecked and enabled first, so every rebuild starts from the same
                // checkbox state whatever an earlier build or the user left behind.
                activeSensorsCam2CheckBox.IsChecked = false;
                activeSensorsCam2CheckBox.IsEnabled = true;
                activeSensorsCam2Button.IsEnabled = true;
                // Limits of 255/255 or 0/0 mark the input as unavailable: the checkbox is
                // disabled, the arrow hidden, and SetCam2SensorLayout isn't called, so the label
                // keeps its previous text.
                if (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == 255 && App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax == 255)
                {
                    activeSensorsCam2CheckBox.IsEnabled = false;
                    activeSensorsCam2Button.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax && App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == 0)
                {
                    activeSensorsCam2CheckBox.IsEnabled = false;
                    activeSensorsCam2Button.IsVisible = false;
                }
                else
                {
                    // Mode 0 is off and modes 1 and 2 are on; any other value leaves the checkbox
                    // unchecked from the reset above and the button's visibility unchanged.
                    switch (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode)
                    {
                        case 0:
                            activeSensorsCam2CheckBox.IsChecked = false;
                            activeSensorsCam2Button.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsCam2CheckBox.IsChecked = true;
                            activeSensorsCam2Button.IsVisible = true;
                            break;
                        case 2:
                            activeSensorsCam2CheckBox.IsChecked = true;
                            activeSensorsCam2Button.IsVisible = true;
                            break;
                    }
                    // Equal limits mean only one mode is allowed, so both controls are disabled;
                    // for example, min=max=2 shows the rising arrow but neither control can be
                    // used. Equal limits outside 0..2 leave both enabled.
                    if (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin)
                        {
                            case 0:
                                activeSensorsCam2CheckBox.IsEnabled = false;
                                activeSensorsCam2Button.IsEnabled = false;
                                break;
                            case 1:
                                activeSensorsCam2CheckBox.IsEnabled = false;
                                activeSensorsCam2Button.IsEnabled = false;
                                break;
                            case 2:
                                activeSensorsCam2CheckBox.IsEnabled = false;
                                activeSensorsCam2Button.IsEnabled = false;
                                break;
                        }
                    }
                    
                    SetCam2SensorLayout();
                }
                // Set even when the input is unavailable, so from here on the handlers react to
                // user input.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // The callback comes from whoever created the page; this page only forwards the tap.
            FlashWriteCallback.Invoke();
        }

        public void SetCam2SensorLayout()
        {
            try
            {            
                // Mode 1 shows the down arrow and the Falling label, mode 2 the up arrow and
                // Rising; any other value, including 0, hides the button and clears the label.
                switch (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode)
                {
                    case 1:
                        activeSensorsCam2Button.IsVisible = true;
                        activeSensorsCam2Button.Source = "icon_greenarrowdown.png";
                        activeSensorsCam2Label.Text = "Orientation - [Falling]";
                        break;
                    case 2:
                        activeSensorsCam2Button.IsVisible = true;
                        activeSensorsCam2Button.Source = "icon_greenarrowup.png";
                        activeSensorsCam2Label.Text = "Orientation - [Rising]";
                        break;
                    default:
                        activeSensorsCam2Button.IsVisible = false;
                        activeSensorsCam2Label.Text = "";
                        break;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void activeSensorsCam2Button_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Taps are ignored until buildPage has finished.
                if (loadCompleted)
                {
                    if (handleSelection)
                    {
                        // Queued on the main thread, so handleSelection is reset below before the
                        // dialog even appears.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            bool answer = await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel");
                            if (answer)
                            {
                                // Toggles the orientation: mode 1 becomes 2, and 2 or any other
                                // value becomes 1. The third byte sent equals the new mode, and
                                // the device write happens before the local table is updated.
                                if (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode == 1)
                                {
                                    ThreePartWriteCallback.Invoke(0xE6, 0x74, 0x02);
                                    App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode = 2;
                                }
                                else
                                {
                                    ThreePartWriteCallback.Invoke(0xE6, 0x74, 0x01);
                                    App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode = 1;
                                }
                            }

                            // Runs after Cancel too, so the arrow and label always match the
                            // stored mode.
                            SetCam2SensorLayout();
                        });
                    }
                    handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void activeSensorsCam2CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                // Ignores IsChecked changes made while buildPage runs.
                if (loadCompleted)
                {
                    // False only for the event raised by the Cancel revert below, which must not
                    // prompt again.
                    if (handleSelection)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            bool answer = await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel");
                            if (answer)
                            {
                                // Checking always selects mode 1 (Falling) and unchecking sends 0;
                                // as with the button, the third byte equals the new mode.
                                if (activeSensorsCam2CheckBox.IsChecked)
                                {
                                    ThreePartWriteCallback.Invoke(0xE6, 0x74, 0x01);
                                    App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode = 1;
                                }
                                else
                                {
                                    ThreePartWriteCallback.Invoke(0xE6, 0x74, 0x00);
                                    App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode = 0;
                                }
                            }
                            else
                            {
                                // Set before IsChecked is reverted, because that assignment raises
                                // CheckedChanged again; the nested call sees false, skips the
                                // prompt and sets the flag back to true at its end.
                                handleSelection = false;
                                switch (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode)
                                {
                                    case 0:
                                        activeSensorsCam2CheckBox.IsChecked = false;
                                        activeSensorsCam2Button.IsVisible = false;
                                        break;
                                    case 1:
                                        activeSensorsCam2CheckBox.IsChecked = true;
                                        activeSensorsCam2Button.IsVisible = true;
                                        break;
                                    case 2:
                                        activeSensorsCam2CheckBox.IsChecked = true;
                                        activeSensorsCam2Button.IsVisible = true;
                                        break;
                                }
                                
                            }
                            // After either answer the arrow and label are refreshed from the
                            // stored mode, and then the caller's BuildMenuCallback runs.
                            SetCam2SensorLayout();
                            BuildMenuCallback.Invoke();
                        });
                    }
                    // Runs right after the dialog is queued, so it doesn't wait for the user's
                    // answer.
                    handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
