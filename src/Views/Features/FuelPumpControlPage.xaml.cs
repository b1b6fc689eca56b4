/*
 * Builds, in code, a settings page for the connected device's fuel sensor and fuel pump values,
 * with one stepper per setting, a driver output row and a loading overlay bound to the view model.
 * buildPage copies limits and current values from App.SharedConnectedDevice into the steppers.
 * Each stepper's ValueChanged handler writes the edited value into the shared setup table and
 * passes it to the three-byte write callback supplied by the caller. The loadCompleted flag keeps
 * those handlers from writing while buildPage is filling in values. A "ReloadPage" message
 * received while the page is showing reloads the values, and tapping the status image calls the
 * flash write callback.
 */
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.ViewModels;
using MyApp.ViewModels.Features;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    public partial class FuelPumpControlPage : ContentPage
    {
        private Label title;
        private Image connectionStatusImage;
        private ScrollView verticalScroller;
        private Frame fuelSensorGroupBox;
        private Stepper fuelSensorValveNumericUpDown;
        private Stepper fuelControlSensitivityNumericUpDown;
        private Stepper fuelSaftyPressureNumericUpDown;
        private Stepper fuelPumpLowNumericUpDown;
        private Stepper fuelPumpHighNumericUpDown;
        private Label fuelPumpDriverOutputValueLabel;

        /// <summary>
        /// Last size seen, compared in OnSizeAllocated so the column settings are re-applied only
        /// when the size really changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// False while values are being loaded into the steppers, so the ValueChanged events that
        /// loading raises are not sent back to the device.
        /// </summary>
        private bool loadCompleted = false;
        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;

        /// <summary>
        /// Builds the controls only; no callbacks or view model are set and no values are loaded.
        /// </summary>
        public FuelPumpControlPage()
        {
            InitializeComponent();
        }

        public FuelPumpControlPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // Xamarin.Forms reports -1 for both until the page is laid out, so the first
                // UpdateLayout call takes the portrait branch until OnSizeAllocated supplies a
                // real size.
                width = Width;
                height = Height;

                // Must be set before UpdateLayout, which casts BindingContext to BaseViewModel.
                BindingContext = vm;
                UpdateLayout();

                // Posted to the main thread queue, so buildPage runs after the constructor has
                // returned.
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
                // The flag is cleared before the rebuild so the stepper changes made by buildPage
                // are not written back to the device.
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
                // Paired with the subscription in OnAppearing, so reload messages are only handled
                // while the page is showing.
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

                // Size allocation can repeat with the same size; only a change pushes new column
                // values to the view model.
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
                // Wider than tall counts as landscape: 800 by 400 gives 200 and 100 with "Start",
                // while equal sides fall to the portrait values.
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
                // Both tables come from the shared connected device; the handlers below write
                // edits back into this same setup table.
                var limits = App.SharedConnectedDevice.LimitTableData;
                var setup = App.SharedConnectedDevice.SetupTableData;

                // The limit table gives the pressures in bar, the ECU keeps bar * 10
                LimitedStepper.Set(fuelSensorValveNumericUpDown, limits.FuelSensorValueMin, limits.FuelSensorValueMax, setup.FuelSensorValue / 10.0);
                LimitedStepper.Set(fuelControlSensitivityNumericUpDown, limits.FuelControlSensitivityMin, limits.FuelControlSensitivityMax, setup.FuelControlSensitivity);
                LimitedStepper.Set(fuelSaftyPressureNumericUpDown, limits.FuelSafetyPressureMin, limits.FuelSafetyPressureMax, setup.FuelSafetyPressure / 10.0);
                LimitedStepper.Set(fuelPumpLowNumericUpDown, limits.FuelPumpLowLimitMin, limits.FuelPumpLowLimitMax, setup.FuelPumpLowLimit);
                LimitedStepper.Set(fuelPumpHighNumericUpDown, limits.FuelPumpHighLimitMin, limits.FuelPumpHighLimitMax, setup.FuelPumpHighLimit);

                // A positive pin index lets DeviceHelper fill the label; zero or less hides it,
                // and the "Driver Output" caption hides with it through BindVisibilityTo.
                if (setup.FuelPumpPinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(setup.FuelPumpPinIndex, fuelPumpDriverOutputValueLabel);
                }
                else
                {
                    fuelPumpDriverOutputValueLabel.IsVisible = false;
                }

                // Set only after every stepper is loaded; if an exception occurs earlier, the flag
                // stays false and no edits are written until a reload succeeds.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Bound to the connection status image in the title bar.
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        private void fuelSensorValveNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The stepper shows bar in 0.1 steps, while the stored value is tenths of a
                    // bar: 2.3 times 10 gives 22.999..., which Convert.ToInt32 rounds to 23. The
                    // stepper maximum of 25 bar gives 250, which fits in a byte.
                    App.SharedConnectedDevice.SetupTableData.FuelSensorValue = Convert.ToInt32(fuelSensorValveNumericUpDown.Value * 10);
                    // The first two bytes select this setting. The other handlers use 230 with 91,
                    // 99, 118 and 119, and the new value goes as the third byte.
                    ThreePartWriteCallback(230, 89, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelSensorValue));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelControlSensitivityNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Integer stepper with step 1 and maximum 255, so the value stays within byte
                    // range for Convert.ToByte.
                    App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity = Convert.ToInt32(fuelControlSensitivityNumericUpDown.Value);
                    ThreePartWriteCallback(230, 91, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelSaftyPressureNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Same tenths-of-a-bar scaling as the fuel sensor valve handler.
                    App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure = Convert.ToInt32(fuelSaftyPressureNumericUpDown.Value * 10);
                    ThreePartWriteCallback(230, 99, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelPumpLowNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Stored unscaled; the stepper's 0 to 255 range keeps Convert.ToByte in range.
                    App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit = Convert.ToInt32(fuelPumpLowNumericUpDown.Value);
                    ThreePartWriteCallback(230, 118, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelPumpHighNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Stored unscaled, like the low limit, with the same 0 to 255 stepper range.
                    App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit = Convert.ToInt32(fuelPumpHighNumericUpDown.Value);
                    ThreePartWriteCallback(230, 119, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            // Title bar
            title = new Label
            {
                Text = "Fuel Pump Control Settings",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5)
            };
            title.SetAppThemeColor(Label.TextColorProperty, GetResourceColor("LightHeaderLabelColor"), GetResourceColor("DarkHeaderLabelColor"));
            title.FontSize = 14;

            connectionStatusImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            var flashWriteTap = new TapGestureRecognizer();
            flashWriteTap.Tapped += flashWrite_Tapped;
            flashWriteTap.NumberOfTapsRequired = 1;
            connectionStatusImage.GestureRecognizers.Add(flashWriteTap);

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { title, connectionStatusImage }
            };
            Shell.SetTitleView(this, titleView);

            // Fuel sensor settings
            var fuelSensorsHeader = new Label
            {
                Text = "Fuel Sensors",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = GetResourceColor("Primary")
            };

            var separator = new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };

            var settingsGrid = new Grid();
            for (int row = 0; row < 6; row++)
            {
                settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(115) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            fuelSensorValveNumericUpDown = AddStepperRow(settingsGrid, 0, "Fuel Sensor Valve", "{0:F1} Bar", 25, 0.1, fuelSensorValveNumericUpDown_ValueChanged);
            fuelControlSensitivityNumericUpDown = AddStepperRow(settingsGrid, 1, "Fuel Ctrl Sensitivity", null, 255, 1, fuelControlSensitivityNumericUpDown_ValueChanged);
            fuelSaftyPressureNumericUpDown = AddStepperRow(settingsGrid, 2, "Fuel Safety Pressure", "{0:F1} Bar", 25, 0.1, fuelSaftyPressureNumericUpDown_ValueChanged);
            fuelPumpLowNumericUpDown = AddStepperRow(settingsGrid, 3, "Fuel Pump Low[0..254]", null, 255, 1, fuelPumpLowNumericUpDown_ValueChanged);
            fuelPumpHighNumericUpDown = AddStepperRow(settingsGrid, 4, "Fuel Pump High[0..254]", null, 255, 1, fuelPumpHighNumericUpDown_ValueChanged);

            fuelPumpDriverOutputValueLabel = new Label
            {
                Text = "GP Output 1",
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            var driverOutputLabel = new Label
            {
                Text = "Driver Output",
                VerticalTextAlignment = TextAlignment.Center
            };
            BindVisibilityTo(driverOutputLabel, fuelPumpDriverOutputValueLabel);
            settingsGrid.Children.Add(driverOutputLabel, 0, 5);
            settingsGrid.Children.Add(fuelPumpDriverOutputValueLabel, 1, 5);
            Grid.SetColumnSpan(fuelPumpDriverOutputValueLabel, 2);

            fuelSensorGroupBox = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 5,
                Padding = new Thickness(8),
                Content = new StackLayout
                {
                    Children = { fuelSensorsHeader, separator, settingsGrid }
                }
            };

            verticalScroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children = { fuelSensorGroupBox }
                }
            };

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Children = { verticalScroller }
            };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            // Loading overlay
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = GetResourceColor("Primary")
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoadingIndicator");

            var loadingMessage = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            loadingMessage.SetBinding(Label.TextProperty, "LoadingIndicatorMessage");

            var loadingGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loadingGrid.Children.Add(loadingIndicator, 0, 0);
            loadingGrid.Children.Add(loadingMessage, 0, 1);

            var loadingOverlay = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9,
                Children = { loadingGrid }
            };
            loadingOverlay.SetBinding(IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children = { mainLayout, loadingOverlay }
            };
        }

        /// <summary>
        /// Fills one grid row with a caption in column 0, a live value label in column 1 and the
        /// stepper in column 2. It returns the stepper so the caller can keep it in the field that
        /// buildPage and the handlers use.
        /// </summary>
        private Stepper AddStepperRow(Grid grid, int row, string caption, string valueFormat, double maximum, double increment, EventHandler<ValueChangedEventArgs> valueChanged)
        {
            var stepper = new Stepper
            {
                Minimum = 0,
                Maximum = maximum,
                Increment = increment,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            var captionLabel = new Label { Text = caption };
            // The caption and the value label follow the stepper's visibility and enabled state,
            // so hiding the stepper hides the whole row.
            BindVisibilityTo(captionLabel, stepper);
            captionLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(captionLabel, 0, row);

            var valueLabel = new Label
            {
                TextColor = GetResourceColor("Primary"),
                BindingContext = stepper
            };
            // The label's BindingContext is the stepper, so it shows the stepper's Value. A null
            // format shows the number as is, while "{0:F1} Bar" shows 2.3 as "2.3 Bar".
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: valueFormat));
            BindVisibilityTo(valueLabel, stepper);
            valueLabel.VerticalOptions = LayoutOptions.Center;
            valueLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "ValueColumnHorizontalTextAlignment");
            grid.Children.Add(valueLabel, 1, row);

            stepper.ValueChanged += valueChanged;
            grid.Children.Add(stepper, 2, row);

            return stepper;
        }

        /// <summary>
        /// Binds the target's IsVisible and IsEnabled to the same properties on the source, so the
        /// target tracks any later change to the source.
        /// </summary>
        private static void BindVisibilityTo(VisualElement target, VisualElement source)
        {
            target.SetBinding(IsVisibleProperty, new Binding("IsVisible", source: source));
            target.SetBinding(IsEnabledProperty, new Binding("IsEnabled", source: source));
        }

        /// <summary>
        /// Looks up the key in the application resources and casts the entry, so the entry must be
        /// a Color.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }
    }
}
