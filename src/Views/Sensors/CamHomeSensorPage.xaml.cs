/*
 * Shows and edits a connected device's cam home sensor mode and synchronizing tooth. Limits and
 * current values come from App.SharedConnectedDevice, and every change goes out through callbacks
 * handed in by whoever creates the page. The constructor stores the callbacks, binds the view
 * model and queues buildPage on the main thread. buildPage sets up the checkbox and numeric
 * control from the limit and setup tables, then sets loadCompleted. Until that flag is set, the
 * event handlers ignore control changes, so programmatic updates are never written back. A
 * "ReloadPage" message, subscribed only while the page is visible, clears the flag and rebuilds.
 */
using MyApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CamHomeSensorPage : ContentPage
    {
        /// <summary>
        /// The last size the layout was computed for, so OnSizeAllocated can skip repeated
        /// allocations of the same size.
        /// </summary>
        double width, height;
        /// <summary>
        /// Guards every write handler. It is false from construction until buildPage finishes, and
        /// again from a "ReloadPage" message until the rebuild ends. If buildPage throws before its
        /// last step, the flag stays false and user edits are ignored.
        /// </summary>
        bool loadCompleted;

        /// <summary>
        /// Supplied by the page's creator. The page only invokes these and never checks them for
        /// null.
        /// </summary>
        Action FlashWriteCallback;
        Action<byte, byte, byte> ThreePartWriteCallback;
        Action BuildMenuCallback;

        public CamHomeSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // Width and Height have not been allocated yet, so the first UpdateLayout works
                // from pre-layout values. Equal values take the portrait branch, because width >
                // height is false.
                width = Width;
                height = Height;
                BindingContext = vm;
                UpdateLayout();

                // Queued rather than called directly, so the controls are populated on the main
                // thread after construction returns.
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
                // The reload clears loadCompleted first, so the control changes buildPage makes
                // send no writes to the device.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    //Reload the Page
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
                // Pairs with the subscription in OnAppearing, so a hidden page does not rebuild on
                // reload messages and each appearance leaves one subscription.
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

                // Only a real size change recomputes columns. For example, rotating from 400x800
                // to 800x400 makes width > height, so the view model gets name 200, value 100 and
                // "Start" alignment.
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

        void UpdateLayout()
        {
            try
            {
                // Assumes the binding context is a BaseViewModel. Any other object makes the cast
                // throw, and the error is tracked.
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
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void buildPage()
        {
            try
            {
                // Every rebuild starts from an unchecked, visible, enabled checkbox and an enabled
                // numeric control. Each branch below only narrows that state.
                activeSensorsHomeCheckBox.IsChecked = false;
                activeSensorsHomeCheckBox.IsVisible = true;
                activeSensorsHomeCheckBox.IsEnabled = true;
                homeTeethNumericUpDown.IsEnabled = true;

                // Both tooth limits equal to 255 hides the tooth control entirely. Its value and
                // range are then left untouched.
                if (App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax == 255)
                {
                    homeTeethNumericUpDown.IsVisible = false;
                }
                else
                {
                    homeTeethNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.SynchronizingTooth;

                    // Equal minimum and maximum leave a single allowed value, so the control shows
                    // it but is disabled and its range is not set.
                    if (App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin == App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax)
                        homeTeethNumericUpDown.IsEnabled = false;
                    else
                    {
                        homeTeethNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin;
                        homeTeethNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax;
                    }
                }

                // Both mode limits equal to 255 hides the checkbox. This branch, like the
                // deactivated one below, skips SetHomeSensorLayout, so the image and label keep
                // whatever state they had.
                if (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax == 255)
                {
                    activeSensorsHomeCheckBox.IsVisible = false;
                }
                //Cam Home Sensor has been deactivated
                else if (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax &&
                         App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == 0)
                {
                    activeSensorsHomeCheckBox.IsEnabled = false;
                    homeTeethNumericUpDown.IsVisible = false;
                }
                else
                {
                    //Range of the CAM Home Sensor Mode
                    switch (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode)
                    {
                        //Deactivated
                        case 0:
                            activeSensorsHomeCheckBox.IsChecked = false;
                            homeTeethNumericUpDown.IsVisible = false;
                            break;
                        //Active - Falling Edge
                        case 1:
                            activeSensorsHomeCheckBox.IsChecked = true;
                            homeTeethNumericUpDown.IsVisible = true;
                            break;
                        //Active - Rising Edge
                        case 2:
                            activeSensorsHomeCheckBox.IsChecked = true;
                            homeTeethNumericUpDown.IsVisible = true;
                            break;
                    }

                    // A fixed mode range locks both controls whatever the single allowed mode is.
                    // Every case disables the same two controls.
                    if (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin)
                        {
                            //Deactivated
                            case 0:
                                activeSensorsHomeCheckBox.IsEnabled = false;
                                homeTeethNumericUpDown.IsEnabled = false;
                                break;
                            //Active - Falling Edge
                            case 1:
                                activeSensorsHomeCheckBox.IsEnabled = false;
                                homeTeethNumericUpDown.IsEnabled = false;
                                break;
                            //Active - Rising Edge
                            case 2:
                                activeSensorsHomeCheckBox.IsEnabled = false;
                                homeTeethNumericUpDown.IsEnabled = false;
                                break;
                        }
                    }

                    SetHomeSensorLayout();
                }

                // Set even in the hidden and deactivated branches, which enables the handlers from
                // here on.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        public void SetHomeSensorLayout()
        {
            try
            {
                // The arrow and label follow the stored mode, not the checkbox alone. A checked
                // box with a mode other than 1 or 2 shows the image with its previous source and
                // text.
                if (activeSensorsHomeCheckBox.IsChecked == true)
                {
                    if (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode == 1)
                    {
                        activeSensorsHomeButtonImage.Source = "icon_greenarrowdown.png";
                        activeSensorsHomeLabel.Text = "Cam (Home) - [Falling]";
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode == 2)
                    {
                        activeSensorsHomeButtonImage.Source = "icon_greenarrowup.png";
                        activeSensorsHomeLabel.Text = "Cam (Home) - [Rising]";
                    }

                    activeSensorsHomeButtonImage.IsVisible = true;

                    // Tooth visibility is derived again from the limits here. Sensor changes made
                    // after loading therefore follow the same 255/255 rule as buildPage.
                    if (App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax == 255 &&
                        App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin == 255)
                    {
                        homeTeethNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        homeTeethNumericUpDown.IsVisible = true;
                    }
                }
                else
                {
                    // An unchecked sensor hides both the edge indicator and the tooth control, and
                    // the label drops the edge suffix.
                    activeSensorsHomeButtonImage.IsVisible = false;
                    activeSensorsHomeLabel.Text = "Cam (Home)";
                    homeTeethNumericUpDown.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void activeSensorsHomeButtonImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                //Prevent the Switch from being trigger upon loading
                if (loadCompleted)
                {
                    //Falling =1 and When pressed should CHANGE to Rising=2
                    if (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode == 1)
                    {
                        ThreePartWriteCallback(0xE6, 0x15, 2);
                        App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode = 2;
                    }
                    //Rising = 2 When Pressed should CHANGE to Falling
                    else
                    {
                        ThreePartWriteCallback(0xE6, 0x15, 1);
                        App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode = 1;
                    }

                    SetHomeSensorLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void activeSensorsHomeCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                //Prevent the Switch from being trigger upon loading
                if (loadCompleted)
                {
                    //Enabled Home Sensor
                    if (activeSensorsHomeCheckBox.IsChecked == true)
                    {
                        if (App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax == 255 &&
                            App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin == 255)
                        {
                            homeTeethNumericUpDown.IsVisible = false;
                        }
                        else
                        {
                            homeTeethNumericUpDown.IsVisible = true;
                        }
                        ThreePartWriteCallback(0xE6, 0x15, 1);
                        App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode = 1;
                    }
                    else //Disable Home Sensor
                    {
                        homeTeethNumericUpDown.IsVisible = false;
                        ThreePartWriteCallback(0xE6, 0x15, 0);
                        App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode = 0;
                    }

                    SetHomeSensorLayout();

                    // Runs after the local mode is updated, so the creator's menu rebuild sees the
                    // new mode.
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void homeTeethNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                //Prevent the Switch from being trigger upon loading
                if (loadCompleted)
                {
                    // The double value is rounded to an int and stored locally before the write. A
                    // value outside 0–255 makes Convert.ToByte throw after the local store, so the
                    // new value is kept but not sent.
                    App.SharedConnectedDevice.SetupTableData.SynchronizingTooth = Convert.ToInt32(homeTeethNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0xA0, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.SynchronizingTooth));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
