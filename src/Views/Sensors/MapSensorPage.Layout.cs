/*
 * Builds the MAP sensor settings page in code. It has a title view with a tappable connection
 * icon, a framed, scrolling settings section, a loading overlay and a hidden calibration dialog.
 * Each control's event handler is attached right after the control is created. The three layers
 * are added to one AbsoluteLayout in that order, so the overlay draws over the settings and the
 * dialog draws over both. Labels copy the visibility and enabled state of the control they
 * describe through bindings.
 */
using System;
using System.Linq;
using MyApp.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    public partial class MapSensorPage : ContentPage
    {
        private Label title;
        private Image connectionStatusImage;
        private CheckBox activeSensorsMapCheckBox;
        private CheckBox activeSensorsMapFilteredCheckbox;
        private CheckBox onboardMapSensorCheckBox;
        private Picker engineConfigurationMapSensorTypeComboBox;
        private Image activeSensorsMapButton;
        private Stepper engineConfigurationMapRangeNumericUpDown;
        private Stepper engineConfigurationMapTeethNumericUpDown;
        private Label engineConfigurationLabel;
        private ScrollView verticalScroller;
        private Stepper mapCalibrationValveNumericUpDown;
        private ContentView mapCalibrationDialog;
        private Label mapValueLabel;

        public MapSensorPage()
        {
            InitializeComponent();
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
                Text = "MAP Sensor Settings",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                FontSize = 14
            };
            title.SetAppThemeColor(Label.TextColorProperty, ResourceColor("LightHeaderLabelColor"), ResourceColor("DarkHeaderLabelColor"));

            connectionStatusImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            AddTap(connectionStatusImage, flashWrite_Tapped);

            Shell.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { title, connectionStatusImage }
            });

            // Map sensor settings
            activeSensorsMapCheckBox = CreateCheckBox();
            activeSensorsMapCheckBox.CheckedChanged += activeSensorsMapCheckBox_CheckedChanged;
            activeSensorsMapFilteredCheckbox = CreateCheckBox();
            activeSensorsMapFilteredCheckbox.CheckedChanged += activeSensorsMapFilteredCheckbox_CheckedChanged;
            onboardMapSensorCheckBox = CreateCheckBox();
            onboardMapSensorCheckBox.CheckedChanged += onboardMapSensorCheckBox_CheckedChanged;

            engineConfigurationMapSensorTypeComboBox = new Picker();
            engineConfigurationMapSensorTypeComboBox.SelectedIndexChanged += engineConfigurationMapSensorTypeComboBox_SelectedIndexChanged;

            activeSensorsMapButton = new Image
            {
                HeightRequest = 35,
                Source = "icon_calibrate.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            BindToControl(activeSensorsMapButton, activeSensorsMapCheckBox);
            AddTap(activeSensorsMapButton, activeSensorsMapButton_Tapped);

            engineConfigurationMapRangeNumericUpDown = CreateStepper(7, 0.1);
            engineConfigurationMapRangeNumericUpDown.ValueChanged += engineConfigurationMapRangeNumericUpDown_ValueChanged;
            engineConfigurationMapTeethNumericUpDown = CreateStepper(100, 1);
            engineConfigurationMapTeethNumericUpDown.ValueChanged += engineConfigurationMapTeethNumericUpDown_ValueChanged;
            engineConfigurationLabel = CreateLinkedLabel("Map Tooth", engineConfigurationMapTeethNumericUpDown, false);

            var sensorGrid = new Grid
            {
                RowDefinitions = { AutoRow(), AutoRow(), AutoRow() },
                ColumnDefinitions = { new ColumnDefinition { Width = 50 }, new ColumnDefinition { Width = GridLength.Star } }
            };
            sensorGrid.Children.Add(activeSensorsMapCheckBox, 0, 0);
            sensorGrid.Children.Add(CreateLinkedLabel("Enable", activeSensorsMapCheckBox, true), 1, 0);
            sensorGrid.Children.Add(activeSensorsMapFilteredCheckbox, 0, 1);
            sensorGrid.Children.Add(CreateLinkedLabel("Filter", activeSensorsMapFilteredCheckbox, true), 1, 1);
            sensorGrid.Children.Add(onboardMapSensorCheckBox, 0, 2);
            sensorGrid.Children.Add(CreateLinkedLabel("Onboard Map Sensor", onboardMapSensorCheckBox, true), 1, 2);

            var sensorTypeGrid = new Grid
            {
                RowDefinitions = { AutoRow() },
                ColumnDefinitions = { new ColumnDefinition { Width = 125 }, new ColumnDefinition { Width = GridLength.Star } }
            };
            sensorTypeGrid.Children.Add(CreateLinkedLabel("Map Sensor Type", engineConfigurationMapSensorTypeComboBox, false), 0, 0);
            sensorTypeGrid.Children.Add(engineConfigurationMapSensorTypeComboBox, 1, 0);

            var calibrationGrid = new Grid
            {
                RowDefinitions = { AutoRow() },
                ColumnDefinitions = { new ColumnDefinition { Width = 50 }, new ColumnDefinition { Width = GridLength.Star } }
            };
            calibrationGrid.Children.Add(activeSensorsMapButton, 0, 0);
            calibrationGrid.Children.Add(CreateLinkedLabel("Sensor Calibration", activeSensorsMapButton, true), 1, 0);

            var nameColumn = new ColumnDefinition();
            nameColumn.SetBinding(ColumnDefinition.WidthProperty, "NameColumnWidth");
            var valueColumn = new ColumnDefinition();
            valueColumn.SetBinding(ColumnDefinition.WidthProperty, "ValueColumnWidth");
            var engineGrid = new Grid
            {
                RowDefinitions = { AutoRow(), AutoRow() },
                ColumnDefinitions = { nameColumn, valueColumn, new ColumnDefinition { Width = GridLength.Star } }
            };
            engineGrid.Children.Add(CreateLinkedLabel("Map Scale", engineConfigurationMapRangeNumericUpDown, false), 0, 0);
            engineGrid.Children.Add(CreateValueLabel(engineConfigurationMapRangeNumericUpDown, "{0:F1} Bar", true), 1, 0);
            engineGrid.Children.Add(engineConfigurationMapRangeNumericUpDown, 2, 0);
            engineGrid.Children.Add(engineConfigurationLabel, 0, 1);
            engineGrid.Children.Add(CreateValueLabel(engineConfigurationMapTeethNumericUpDown, null, true), 1, 1);
            engineGrid.Children.Add(engineConfigurationMapTeethNumericUpDown, 2, 1);

            verticalScroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        CreateFrame(new StackLayout
                        {
                            Children =
                            {
                                CreateHeaderLabel("Map Sensor"),
                                CreateSeparator(),
                                sensorGrid,
                                sensorTypeGrid,
                                calibrationGrid,
                                engineGrid
                            }
                        })
                    }
                }
            };

            var settingsLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Children = { verticalScroller }
            };
            FillAbsolute(settingsLayout);

            // Loading overlay
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = ResourceColor("Primary")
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
                RowDefinitions = { AutoRow(), AutoRow() }
            };
            loadingGrid.Children.Add(loadingIndicator, 0, 0);
            loadingGrid.Children.Add(loadingMessage, 0, 1);

            var loadingOverlay = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9,
                Children = { loadingGrid }
            };
            loadingOverlay.SetBinding(IsVisibleProperty, "ShowLoadingIndicator");
            FillAbsolute(loadingOverlay);

            // Calibration dialog
            var closeImage = new Image
            {
                Source = "icon_close.png",
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            AddTap(closeImage, closeMapCalibration_Tapped);

            var dialogHeaderLabel = CreateHeaderLabel("Map Calibration");
            dialogHeaderLabel.VerticalTextAlignment = TextAlignment.Center;

            var dialogHeaderGrid = new Grid
            {
                RowDefinitions = { AutoRow() },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } }
            };
            dialogHeaderGrid.Children.Add(dialogHeaderLabel, 0, 0);
            dialogHeaderGrid.Children.Add(closeImage, 1, 0);

            mapCalibrationValveNumericUpDown = CreateStepper(100, 1);
            mapCalibrationValveNumericUpDown.ValueChanged += mapCalibrationValveNumericUpDown_ValueChanged;

            mapValueLabel = new Label
            {
                TextColor = Color.Blue,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            mapValueLabel.SetBinding(Label.TextProperty, new Binding("MapSensor", stringFormat: "MAP / Vacuum: {0:F2} Bar"));

            var doneImage = new Image
            {
                Source = "icon_done.png",
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            AddTap(doneImage, doneMapCalibration_Tapped);

            var dialogGrid = new Grid
            {
                RowDefinitions = { AutoRow(), AutoRow(), AutoRow() },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 115 },
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            dialogGrid.Children.Add(new Label { Text = "Calibration Valve", VerticalTextAlignment = TextAlignment.Center }, 0, 0);
            dialogGrid.Children.Add(CreateValueLabel(mapCalibrationValveNumericUpDown, "{0:F0}", false), 1, 0);
            dialogGrid.Children.Add(mapCalibrationValveNumericUpDown, 2, 0);
            dialogGrid.Children.Add(mapValueLabel, 0, 1);
            Grid.SetColumnSpan(mapValueLabel, 3);
            dialogGrid.Children.Add(doneImage, 2, 2);

            mapCalibrationDialog = new ContentView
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
                        CreateFrame(new StackLayout
                        {
                            Children = { dialogHeaderGrid, CreateSeparator(), dialogGrid }
                        })
                    }
                }
            };
            FillAbsolute(mapCalibrationDialog);

            Content = new AbsoluteLayout
            {
                Children = { settingsLayout, loadingOverlay, mapCalibrationDialog }
            };
        }

        /// <summary>
        /// The cast throws if the resource key is missing or does not hold a Color.
        /// </summary>
        private static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        private static RowDefinition AutoRow()
        {
            return new RowDefinition { Height = GridLength.Auto };
        }

        /// <summary>
        /// Proportional bounds (0,0,1,1) with all flags set make the view fill the whole
        /// AbsoluteLayout at any page size.
        /// </summary>
        private static void FillAbsolute(View view)
        {
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
        }

        private static void AddTap(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += handler;
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Binds to the source's IsVisible and IsEnabled, not to a checkbox's IsChecked. Hiding or
        /// disabling a control therefore hides or disables its label or icon too.
        /// </summary>
        private static void BindToControl(VisualElement target, VisualElement source)
        {
            target.SetBinding(IsVisibleProperty, new Binding("IsVisible", source: source));
            target.SetBinding(IsEnabledProperty, new Binding("IsEnabled", source: source));
        }

        private static Frame CreateFrame(View content)
        {
            return new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 5,
                Padding = new Thickness(8),
                Content = content
            };
        }

        private static Label CreateHeaderLabel(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("Primary")
            };
        }

        private static BoxView CreateSeparator()
        {
            return new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };
        }

        /// <summary>
        /// IsChecked is set before any CheckedChanged handler is attached, so the starting checked
        /// state raises no event.
        /// </summary>
        private static CheckBox CreateCheckBox()
        {
            return new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        /// <summary>
        /// Every stepper starts at its minimum of 0. For example, the range stepper (maximum 7,
        /// increment 0.1) moves in 0.1 Bar steps across 71 positions.
        /// </summary>
        private static Stepper CreateStepper(double maximum, double increment)
        {
            return new Stepper
            {
                Minimum = 0,
                Maximum = maximum,
                Increment = increment,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
        }

        private static Label CreateLinkedLabel(string text, VisualElement source, bool alignStart)
        {
            var label = new Label { Text = text };
            BindToControl(label, source);
            label.VerticalTextAlignment = TextAlignment.Center;
            if (alignStart)
            {
                label.HorizontalTextAlignment = TextAlignment.Start;
            }
            return label;
        }

        private static Label CreateValueLabel(Stepper stepper, string format, bool linkToStepper)
        {
            // The BindingContext is the stepper itself, so the binding paths below resolve against
            // the stepper rather than the page's context.
            var label = new Label
            {
                TextColor = ResourceColor("Primary"),
                BindingContext = stepper
            };
            // With format "{0:F1} Bar", a value of 2.5 shows as "2.5 Bar". A null format shows the
            // plain value.
            label.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: format));
            if (linkToStepper)
            {
                BindToControl(label, stepper);
            }
            label.VerticalOptions = LayoutOptions.Center;
            label.SetBinding(Label.HorizontalTextAlignmentProperty, "ValueColumnHorizontalTextAlignment");
            return label;
        }
    }
}
