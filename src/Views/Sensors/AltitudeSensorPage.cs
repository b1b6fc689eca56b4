/*
 * Builds the altitude sensor settings page in code, stacking the settings form, a loading overlay
 * and a hidden calibration dialog in one AbsoluteLayout, so later children draw over earlier ones.
 */
using MyApp.Helpers;
using Xamarin.Forms;

namespace MyApp.Views.Sensors
{
    public partial class AltitudeSensorPage : ContentPage
    {
        private Label title;
        private Image connectionStatusImage;
        private CheckBox activeSensorsAltitudeCheckBox;
        private CheckBox activeSensorsAltitudeCompensateCheckbox;
        private Label creditLabel;
        private Image activeSensorsAltitudeButton;
        /// <summary>
        /// Both steppers run from 0 to 255 in steps of 1, and their labels show the value with no
        /// decimals.
        /// </summary>
        private Stepper ignitionTimingAdjustmentNumericUpDown;
        private Stepper altitudeCalibrationValveNumericUpDown;
        private ScrollView verticalScroller;
        private ContentView altitudeCalibrationDialog;
        private Label altitudeLabel;

        /// <summary>
        /// BindStateTo ties each label to its control's visibility and enabled state, so hiding or
        /// disabling a control also hides or disables its label.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            var primaryColor = (Color)Application.Current.Resources["Primary"];

            // Title bar
            title = new Label
            {
                Text = "Altitude Sensor Settings",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                FontSize = 14
            };
            title.SetAppThemeColor(Label.TextColorProperty,
                (Color)Application.Current.Resources["LightHeaderLabelColor"],
                (Color)Application.Current.Resources["DarkHeaderLabelColor"]);

            connectionStatusImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            var connectionStatusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            connectionStatusTap.Tapped += flashWrite_Tapped;
            connectionStatusImage.GestureRecognizers.Add(connectionStatusTap);

            Shell.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { title, connectionStatusImage }
            });

            // Named controls
            activeSensorsAltitudeCheckBox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            activeSensorsAltitudeCheckBox.CheckedChanged += activeSensorsAltitudeCheckBox_CheckedChanged;

            activeSensorsAltitudeCompensateCheckbox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            activeSensorsAltitudeCompensateCheckbox.CheckedChanged += activeSensorsAltitudeCompensateCheckbox_CheckedChanged;

            creditLabel = new Label
            {
                Margin = new Thickness(50, 0, 0, 0),
                Text = "1 Cr",
                TextColor = Color.Red,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };

            activeSensorsAltitudeButton = new Image
            {
                HeightRequest = 35,
                Source = ImageSource.FromFile("icon_calibrate.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            ignitionTimingAdjustmentNumericUpDown = new Stepper
            {
                Minimum = 0,
                Maximum = 255,
                Increment = 1,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            ignitionTimingAdjustmentNumericUpDown.ValueChanged += ignitionTimingAdjustmentNumericUpDown_ValueChanged;

            altitudeCalibrationValveNumericUpDown = new Stepper
            {
                Minimum = 0,
                Maximum = 255,
                Increment = 1,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            altitudeCalibrationValveNumericUpDown.ValueChanged += altitudeCalibrationValveNumericUpDown_ValueChanged;

            // Sensor enable rows
            var enableGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var enableLabel = new Label
            {
                Text = "Enable",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            BindStateTo(enableLabel, activeSensorsAltitudeCheckBox);
            BindStateTo(creditLabel, activeSensorsAltitudeCompensateCheckbox);

            var compensateLabel = new Label
            {
                Text = "Enable Compensation",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            BindStateTo(compensateLabel, activeSensorsAltitudeCompensateCheckbox);

            enableGrid.Children.Add(activeSensorsAltitudeCheckBox, 0, 0);
            enableGrid.Children.Add(enableLabel, 1, 0);
            enableGrid.Children.Add(creditLabel, 1, 0);
            enableGrid.Children.Add(activeSensorsAltitudeCompensateCheckbox, 0, 1);
            enableGrid.Children.Add(compensateLabel, 1, 1);

            // Sensor calibration row
            var calibrationGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            BindStateTo(activeSensorsAltitudeButton, activeSensorsAltitudeCheckBox);
            var calibrationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            calibrationTap.Tapped += activeSensorsAltitudeButton_Tapped;
            activeSensorsAltitudeButton.GestureRecognizers.Add(calibrationTap);

            var calibrationLabel = new Label
            {
                Text = "Sensor Calibration",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            BindStateTo(calibrationLabel, activeSensorsAltitudeButton);

            calibrationGrid.Children.Add(activeSensorsAltitudeButton, 0, 0);
            calibrationGrid.Children.Add(calibrationLabel, 1, 0);

            // Ignition timing adjustment row
            var nameColumn = new ColumnDefinition();
            nameColumn.SetBinding(ColumnDefinition.WidthProperty, "NameColumnWidth");
            var valueColumn = new ColumnDefinition();
            valueColumn.SetBinding(ColumnDefinition.WidthProperty, "ValueColumnWidth");

            var ignitionGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions =
                {
                    nameColumn,
                    valueColumn,
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var ignitionNameLabel = new Label
            {
                Text = "Ign Timing Adj/1000m",
                VerticalTextAlignment = TextAlignment.Center
            };
            BindStateTo(ignitionNameLabel, ignitionTimingAdjustmentNumericUpDown);

            var ignitionValueLabel = new Label
            {
                TextColor = primaryColor,
                BindingContext = ignitionTimingAdjustmentNumericUpDown,
                VerticalOptions = LayoutOptions.Center
            };
            ignitionValueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0} DEG"));
            BindStateTo(ignitionValueLabel, ignitionTimingAdjustmentNumericUpDown);
            ignitionValueLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "ValueColumnHorizontalTextAlignment");

            ignitionGrid.Children.Add(ignitionNameLabel, 0, 0);
            ignitionGrid.Children.Add(ignitionValueLabel, 1, 0);
            ignitionGrid.Children.Add(ignitionTimingAdjustmentNumericUpDown, 2, 0);

            // Settings frame
            var sensorLayout = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Text = "Altitude Sensor",
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = primaryColor
                    },
                    new BoxView
                    {
                        Color = Color.Gray,
                        HeightRequest = 2,
                        HorizontalOptions = LayoutOptions.Fill
                    },
                    enableGrid,
                    calibrationGrid,
                    ignitionGrid
                }
            };

            verticalScroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Frame
                        {
                            BorderColor = Color.Gray,
                            CornerRadius = 5,
                            Padding = new Thickness(8),
                            Content = sensorLayout
                        }
                    }
                }
            };

            var pageLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Children = { verticalScroller }
            };
            AbsoluteLayout.SetLayoutBounds(pageLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pageLayout, AbsoluteLayoutFlags.All);

            // Loading overlay
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = primaryColor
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
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            loadingGrid.Children.Add(loadingIndicator, 0, 0);
            loadingGrid.Children.Add(loadingMessage, 0, 1);

            var loadingOverlay = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9,
                Children = { loadingGrid }
            };
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);

            // Altitude calibration dialog
            var dialogTitleGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var dialogTitle = new Label
            {
                Text = "Altitude Calibration",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = primaryColor
            };

            var closeImage = new Image
            {
                Source = ImageSource.FromFile("icon_close.png"),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            var closeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closeTap.Tapped += closeAltitudeCalibration_Tapped;
            closeImage.GestureRecognizers.Add(closeTap);

            dialogTitleGrid.Children.Add(dialogTitle, 0, 0);
            dialogTitleGrid.Children.Add(closeImage, 1, 0);

            var valveGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(115) },
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var valveNameLabel = new Label
            {
                Text = "Calibration Valve",
                VerticalTextAlignment = TextAlignment.Center
            };

            var valveValueLabel = new Label
            {
                TextColor = primaryColor,
                BindingContext = altitudeCalibrationValveNumericUpDown,
                VerticalOptions = LayoutOptions.Center
            };
            valveValueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}"));
            valveValueLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "ValueColumnHorizontalTextAlignment");

            altitudeLabel = new Label
            {
                TextColor = Color.Blue,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            altitudeLabel.SetBinding(Label.TextProperty, new Binding("Altitude", stringFormat: "Altitude: {0:F2} Bar"));

            var doneImage = new Image
            {
                Source = ImageSource.FromFile("icon_done.png"),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            var doneTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            doneTap.Tapped += doneAltitudeCalibration_Tapped;
            doneImage.GestureRecognizers.Add(doneTap);

            valveGrid.Children.Add(valveNameLabel, 0, 0);
            valveGrid.Children.Add(valveValueLabel, 1, 0);
            valveGrid.Children.Add(altitudeCalibrationValveNumericUpDown, 2, 0);
            valveGrid.Children.Add(altitudeLabel, 0, 1);
            Grid.SetColumnSpan(altitudeLabel, 3);
            valveGrid.Children.Add(doneImage, 2, 2);

            altitudeCalibrationDialog = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10, 0),
                IsVisible = false,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 25, 0, 0),
                    Children =
                    {
                        new Frame
                        {
                            BorderColor = Color.Gray,
                            CornerRadius = 5,
                            Padding = new Thickness(8),
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    dialogTitleGrid,
                                    new BoxView
                                    {
                                        Color = Color.Gray,
                                        HeightRequest = 2,
                                        HorizontalOptions = LayoutOptions.Fill
                                    },
                                    valveGrid,
                                    new Label
                                    {
                                        TextColor = Color.Red,
                                        Text = "Note: Start with the value 255 and lower it till your pressure is the same as the barometric pressure of your location. Press OK and press Save."
                                    }
                                }
                            }
                        }
                    }
                }
            };
            AbsoluteLayout.SetLayoutBounds(altitudeCalibrationDialog, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(altitudeCalibrationDialog, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children = { pageLayout, loadingOverlay, altitudeCalibrationDialog }
            };

            // Follows the visibility and enabled state of another control
            void BindStateTo(View target, View source)
            {
                target.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: source));
                target.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: source));
            }
        }
    }
}
