/*
 * Builds the dual-injector settings page in code: a title bar with a tappable connection image, a
 * micro-fuelling type picker, a hidden injector group box with three steppers, and a loading
 * overlay bound to the view model. The constructor builds the layout first and then sets the
 * page's binding context. Only after that does it point the injector group box at the view model's
 * Tune. The `_ViewModelVariant` handlers push picker and stepper values into the view model's
 * Settings and Tune.
 */
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.Services.IO.Connection;
using MyApp.ViewModels;
using MyApp.ViewModels.Features;
using System;

namespace MyApp.Views.Features
{
    public partial class DualInjectorsPage : ContentPage
    {
        DualInjectorsPageViewModel ViewModel;

        Label title;
        Image connectionStatusImage;
        ScrollView verticalScroller;
        Picker microFuelingTypeComboBox;
        Frame microFuellingInjectorGroupBox;
        Stepper injectorRatioAdjustNumericUpDown;
        Stepper injectorDutyLimitNumericUpDown;
        Stepper injectorTimeLimitNumericUpDown;
        Label microFuelingDriverOutputValueLabel;

        public DualInjectorsPage()
        {
            InitializeComponent();

            ViewModel = new DualInjectorsPageViewModel();
            BindingContext = ViewModel;

            // This must come after InitializeComponent, which creates the frame. Bindings inside
            // the box then resolve against ViewModel.Tune instead of the page view model.
            microFuellingInjectorGroupBox.BindingContext = ViewModel.Tune;
        }

        #region Page layout...
        /// <summary>
        /// Builds every control field by hand, so it has to run before anything reads those fields.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            // Title bar...
            title = new Label
            {
                Text = "Dual injector Settings",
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
            var flashWriteTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            flashWriteTapGesture.Tapped += flashWrite_Tapped;
            connectionStatusImage.GestureRecognizers.Add(flashWriteTapGesture);

            var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };
            titleView.Children.Add(title);
            titleView.Children.Add(connectionStatusImage);
            Shell.SetTitleView(this, titleView);

            // Micro fuelling type group box...
            microFuelingTypeComboBox = new Picker();
            Grid.SetRow(microFuelingTypeComboBox, 0);
            Grid.SetColumn(microFuelingTypeComboBox, 0);
            microFuelingTypeComboBox.SelectedIndexChanged += microFuelingTypeComboBox_SelectedIndexChanged;

            var microFuelingTypeHeader = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(135) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            microFuelingTypeHeader.Children.Add(CreateGroupBoxTitle("Micro Fuelling Type"), 0, 0);
            microFuelingTypeHeader.Children.Add(new Image
            {
                Source = "icon_warning.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsAnimationPlaying = true,
                HeightRequest = 25
            }, 1, 0);

            var microFuelingTypeStackLayout = new StackLayout();
            microFuelingTypeStackLayout.Children.Add(microFuelingTypeHeader);
            microFuelingTypeStackLayout.Children.Add(CreateSeparator());
            microFuelingTypeStackLayout.Children.Add(new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            });
            microFuelingTypeStackLayout.Children.Add(microFuelingTypeComboBox);

            var microFuelingTypeGroupBox = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 5,
                Padding = new Thickness(8),
                Content = microFuelingTypeStackLayout
            };
            microFuelingTypeGroupBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: microFuelingTypeComboBox));

            // Micro fuelling injector group box...
            injectorRatioAdjustNumericUpDown = CreateStepper(0, 255, 1);
            injectorRatioAdjustNumericUpDown.ValueChanged += injectorRatioAdjustNumericUpDown_ValueChanged;

            injectorDutyLimitNumericUpDown = CreateStepper(1, 255, 1);
            injectorDutyLimitNumericUpDown.ValueChanged += injectorDutyLimitNumericUpDown_ValueChanged;

            injectorTimeLimitNumericUpDown = CreateStepper(2, 25, 0.1);
            injectorTimeLimitNumericUpDown.ValueChanged += injectorTimeLimitNumericUpDown_ValueChanged;

            microFuelingDriverOutputValueLabel = new Label
            {
                Text = "GP Output 1",
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(microFuelingDriverOutputValueLabel, 3);
            Grid.SetColumn(microFuelingDriverOutputValueLabel, 1);
            Grid.SetColumnSpan(microFuelingDriverOutputValueLabel, 2);

            var nameColumn = new ColumnDefinition();
            nameColumn.SetBinding(ColumnDefinition.WidthProperty, "NameColumnWidth");
            var valueColumn = new ColumnDefinition();
            valueColumn.SetBinding(ColumnDefinition.WidthProperty, "ValueColumnWidth");

            var injectorSettingsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    nameColumn,
                    valueColumn,
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            injectorSettingsGrid.Children.Add(CreateNameLabel(0, "Injector Ratio Adjust", injectorRatioAdjustNumericUpDown));
            injectorSettingsGrid.Children.Add(CreateValueLabel(0, injectorRatioAdjustNumericUpDown, "{0:F0}%"));
            injectorSettingsGrid.Children.Add(injectorRatioAdjustNumericUpDown);
            injectorSettingsGrid.Children.Add(CreateNameLabel(1, "Injection Duty Limit", injectorDutyLimitNumericUpDown));
            injectorSettingsGrid.Children.Add(CreateValueLabel(1, injectorDutyLimitNumericUpDown, "{0:F0}%"));
            injectorSettingsGrid.Children.Add(injectorDutyLimitNumericUpDown);
            injectorSettingsGrid.Children.Add(CreateNameLabel(2, "Injection Time Limit", injectorTimeLimitNumericUpDown));
            injectorSettingsGrid.Children.Add(CreateValueLabel(2, injectorTimeLimitNumericUpDown, "{0:F1} ms"));
            injectorSettingsGrid.Children.Add(injectorTimeLimitNumericUpDown);
            injectorSettingsGrid.Children.Add(CreateNameLabel(3, "Driver Output", microFuelingDriverOutputValueLabel));
            injectorSettingsGrid.Children.Add(microFuelingDriverOutputValueLabel);

            var injectorStackLayout = new StackLayout();
            injectorStackLayout.Children.Add(CreateGroupBoxTitle("Micro Fuelling Injector"));
            injectorStackLayout.Children.Add(CreateSeparator());
            injectorStackLayout.Children.Add(injectorSettingsGrid);

            microFuellingInjectorGroupBox = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 5,
                Padding = new Thickness(8),
                IsVisible = false,
                Content = injectorStackLayout
            };

            // Scrolling page body...
            var groupBoxesStackLayout = new StackLayout();
            groupBoxesStackLayout.Children.Add(microFuelingTypeGroupBox);
            groupBoxesStackLayout.Children.Add(microFuellingInjectorGroupBox);

            verticalScroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = groupBoxesStackLayout
            };

            var mainStackLayout = new StackLayout { Padding = new Thickness(10, 10, 10, 10) };
            AbsoluteLayout.SetLayoutBounds(mainStackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStackLayout, AbsoluteLayoutFlags.All);
            mainStackLayout.Children.Add(verticalScroller);

            // Loading indicator overlay...
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = ResourceColor("Primary")
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoadingIndicator");

            var loadingMessageLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            loadingMessageLabel.SetBinding(Label.TextProperty, "LoadingIndicatorMessage");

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
            loadingGrid.Children.Add(loadingMessageLabel, 0, 1);

            var loadingOverlay = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9
            };
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);
            loadingOverlay.Children.Add(loadingGrid);

            var pageLayout = new AbsoluteLayout();
            pageLayout.Children.Add(mainStackLayout);
            pageLayout.Children.Add(loadingOverlay);
            Content = pageLayout;
        }

        static Color ResourceColor(string key)
        {
            // The cast assumes the application resource stored under key is a Color.
            return (Color)Application.Current.Resources[key];
        }

        static Label CreateGroupBoxTitle(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("Primary")
            };
        }

        static BoxView CreateSeparator()
        {
            return new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };
        }

        /// <summary>
        /// Every stepper starts at 0 and sits in column 2 of its grid row. For example, the
        /// time-limit stepper runs from 0 to 25 in 0.1 steps.
        /// </summary>
        static Stepper CreateStepper(int row, double maximum, double increment)
        {
            var stepper = new Stepper
            {
                Minimum = 0,
                Maximum = maximum,
                Increment = increment,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(stepper, row);
            Grid.SetColumn(stepper, 2);
            return stepper;
        }

        static Label CreateNameLabel(int row, string text, View source)
        {
            var label = new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            // The caption mirrors its control's visibility and enabled state, so hiding or
            // disabling the control does the same to its name.
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: source));
            label.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: source));
            return label;
        }

        static Label CreateValueLabel(int row, Stepper stepper, string stringFormat)
        {
            // Setting BindingContext to the stepper makes the Value binding read the stepper's
            // current value. A value of 12.34 with "{0:F1} ms" displays as "12.3 ms".
            var label = new Label
            {
                TextColor = ResourceColor("Primary"),
                BindingContext = stepper,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 1);
            label.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: stringFormat));
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: stepper));
            label.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: stepper));
            label.SetBinding(Label.HorizontalTextAlignmentProperty, "ValueColumnHorizontalTextAlignment");
            return label;
        }
        #endregion

        #region Top Menu Bar event handlers...
        public void flashWrite_Tapped_ViewModelVariant(System.Object sender, System.EventArgs e)
        {
            // Determine our current connection status...
            switch (CommunicationsManager.MockingMode)
            {
                // When mocking is disabled, the flash write runs without a local connection check.
                case CommunicationsManager.MockingModeEnum.DISABLED:
                    ViewModel.FlashWriteCommand.Execute(null);
                    break;

                // In ECU-only mode, the write runs only when connected. Otherwise the user is told
                // why it cannot run.
                case CommunicationsManager.MockingModeEnum.ECU_ONLY:
                    if (CommunicationsManager.Instance.ConnectionState == CommunicationsManager.ConnectionStateEnum.CONNECTED)
                        ViewModel.FlashWriteCommand.Execute(null);
                    else
                    {
                        // The "connect to the ECU" message appears only when the selected tune
                        // page has a non-empty file name. Its break leaves the switch, skipping
                        // the "no tune loaded" message. In every other case, control falls through
                        // to that message.
                        if (ViewModel.SelectedTunePage != null)
                        {
                            if (ViewModel.SelectedTunePage.FileName != null)
                                if (ViewModel.SelectedTunePage.FileName != "")
                                {
                                    StatusService.Instance.Notify($"Connect to the ECU to write the tune to the ECU flash memory");
                                    break;
                                }
                        }
                        StatusService.Instance.Notify($"There is no tune loaded. Unable to write any tune to the ECU flash memory");
                    }
                    break;

                // Any other mocking mode reports a DAQ connection failure.
                default:
                    StatusService.Instance.Notify($"Unable to connect to the DAQ unit");
                    break;
            }
        }
        #endregion

        #region Microfuelling widgets event handlers...
        private void microFuelingTypeComboBox_SelectedIndexChanged_ViewModelVariant(object sender, EventArgs e)
        {
            // Copies the chosen list entry into Settings. The injector group box is shown only
            // when that entry is non-null and not "None".
            ViewModel.Settings.MicroFuelingType = ViewModel.MicroFuelingTypesList[microFuelingTypeComboBox.SelectedIndex];
            if (ViewModel.Settings.MicroFuelingType != null)
                microFuellingInjectorGroupBox.IsVisible = (ViewModel.Settings.MicroFuelingType != "None");
            else
                microFuellingInjectorGroupBox.IsVisible = false;
        }

        private void injectorRatioAdjustNumericUpDown_ValueChanged_ViewModelVariant(object sender, ValueChangedEventArgs e)
        {
            double newValue = e.NewValue;
            // The cast truncates the double. Stepper steps of 1 from 0 keep this value whole, from
            // 0 to 255.
            ViewModel.Tune.InjectorRatioAdjust = (short)newValue;
        }

        private void injectorDutyLimitNumericUpDown_ValueChanged_ViewModelVariant(object sender, ValueChangedEventArgs e)
        {
            double newValue = e.NewValue;
            ViewModel.Tune.InjectorDutyLimit = (short)newValue;
        }

        private void injectorTimeLimitNumericUpDown_ValueChanged_ViewModelVariant(object sender, ValueChangedEventArgs e)
        {
            double newValue = e.NewValue;
            // The tune stores the time limit in tenths of a millisecond. For example, 2.3 ms
            // becomes 23. Rounding before the cast stops a product such as 22.999… from truncating
            // down to 22.
            ViewModel.Tune.InjectorTimeLimit = (short)Math.Round(newValue * 10);
        }
        #endregion
    }
}
