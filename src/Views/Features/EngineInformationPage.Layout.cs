/*
 * Builds the engine information page in code: a header with a tappable connection icon, two framed
 * field grids in a scroller, and a gray loading overlay bound to ShowLoadingIndicator.
 */
using MyApp.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    public partial class EngineInformationPage : ContentPage
    {
        private Label title;
        private Image connectionStatusImage;
        private Picker engineTypeComboBox;
        private Picker cylindersTypeComboBox;
        private CheckBox twoStrikeEngineCheckbox;
        private Stepper engineConfigurationRPMRangeNumericUpDown;
        private Picker dualMapSelectionComboBox;
        private Picker engineShutdownTypeComboBox;
        private Entry nameTextbox;
        private Entry modelTextbox;
        private Entry engineTextbox;
        private ScrollView verticalScroller;

        /// <summary>
        /// The overlay is added to the AbsoluteLayout after the body, so it draws on top of the
        /// body while shown.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);

            // Block Navigation, if it is in progress
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));

            // Header
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
            var HeaderStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            HeaderStackLayout.Children.Add(title = new Label
            {
                Text = "Engine Information",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 5
            });
            title.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current.Resources["LightHeaderLabelColor"], (Color)Application.Current.Resources["DarkHeaderLabelColor"]);

            var iconTapGesture = new TapGestureRecognizer();
            iconTapGesture.Tapped += flashWrite_Tapped;
            iconTapGesture.NumberOfTapsRequired = 1;

            connectionStatusImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                Margin = 5,
                HeightRequest = 35
            };
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            connectionStatusImage.GestureRecognizers.Add(iconTapGesture);

            HeaderStackLayout.Children.Add(connectionStatusImage);

            Shell.SetTitleView(this, HeaderStackLayout);

            // Labels mirror the visibility and enabled state of the field they describe
            void BindToField(VisualElement element, VisualElement field)
            {
                element.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(VisualElement.IsVisible), source: field));
                element.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(VisualElement.IsEnabled), source: field));
            }

            Label CreateFieldLabel(string text, VisualElement field)
            {
                var label = new Label
                {
                    Text = text,
                    VerticalTextAlignment = TextAlignment.Center
                };
                BindToField(label, field);
                return label;
            }

            Grid CreateFieldGrid(int rowCount)
            {
                var grid = new Grid();
                for (int row = 0; row < rowCount; row++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var nameColumn = new ColumnDefinition();
                nameColumn.SetBinding(ColumnDefinition.WidthProperty, "NameColumnWidth");
                grid.ColumnDefinitions.Add(nameColumn);

                var valueColumn = new ColumnDefinition();
                valueColumn.SetBinding(ColumnDefinition.WidthProperty, "ValueColumnWidth");
                grid.ColumnDefinitions.Add(valueColumn);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                return grid;
            }

            Frame CreateSection(string text, Grid fieldGrid)
            {
                return new Frame
                {
                    BorderColor = Color.Gray,
                    CornerRadius = 5,
                    Padding = 8,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Label // Grid Label
                            {
                                Text = text,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                FontAttributes = FontAttributes.Bold,
                                TextColor = (Color)Application.Current.Resources["Primary"]
                            },
                            new BoxView { Color = Color.Gray, HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill },
                            fieldGrid
                        }
                    }
                };
            }

            // Body
            engineTypeComboBox = new Picker
            {
                IsEnabled = false
            };

            cylindersTypeComboBox = new Picker();

            twoStrikeEngineCheckbox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            engineConfigurationRPMRangeNumericUpDown = new Stepper
            {
                Minimum = 0,
                Maximum = 25500,
                Increment = 100,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            dualMapSelectionComboBox = new Picker();

            engineShutdownTypeComboBox = new Picker();

            nameTextbox = new Entry { Placeholder = "Please enter name", MaxLength = 16 };
            modelTextbox = new Entry { Placeholder = "Please enter model", MaxLength = 16 };
            engineTextbox = new Entry { Placeholder = "Please enter Engine", MaxLength = 16 };

            var rpmValueLabel = new Label
            {
                BindingContext = engineConfigurationRPMRangeNumericUpDown,
                VerticalOptions = LayoutOptions.Center
            };
            rpmValueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0} RPM"));
            BindToField(rpmValueLabel, engineConfigurationRPMRangeNumericUpDown);
            rpmValueLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "ValueColumnHorizontalTextAlignment");

            var engineInformationGrid = CreateFieldGrid(9);

            // Engine Type
            engineInformationGrid.Children.Add(CreateFieldLabel("Engine Type", engineTypeComboBox), 0, 0);
            engineInformationGrid.Children.Add(engineTypeComboBox, 1, 3, 0, 1);

            // Cylinders
            engineInformationGrid.Children.Add(CreateFieldLabel("Cylinders", cylindersTypeComboBox), 0, 1);
            engineInformationGrid.Children.Add(cylindersTypeComboBox, 1, 3, 1, 2);

            // 2 Strike Engine
            engineInformationGrid.Children.Add(CreateFieldLabel("Two Stroke Engine", twoStrikeEngineCheckbox), 0, 2);
            engineInformationGrid.Children.Add(twoStrikeEngineCheckbox, 1, 3, 2, 3);

            // RPM Range
            engineInformationGrid.Children.Add(CreateFieldLabel("RPM Range", engineConfigurationRPMRangeNumericUpDown), 0, 3);
            engineInformationGrid.Children.Add(rpmValueLabel, 1, 3);
            engineInformationGrid.Children.Add(engineConfigurationRPMRangeNumericUpDown, 2, 3);

            // Dual Map Selection
            engineInformationGrid.Children.Add(CreateFieldLabel("Dual Map Selection", dualMapSelectionComboBox), 0, 4);
            engineInformationGrid.Children.Add(new Image
            {
                Source = ImageSource.FromFile("icon_warning.png"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                HeightRequest = 25,
            }, 0, 4);
            engineInformationGrid.Children.Add(dualMapSelectionComboBox, 1, 3, 4, 5);

            // Engine Shutdown
            engineInformationGrid.Children.Add(CreateFieldLabel("Engine Shutdown", engineShutdownTypeComboBox), 0, 5);
            engineInformationGrid.Children.Add(engineShutdownTypeComboBox, 1, 3, 5, 6);

            // Tune/Map Information Frame
            var tuneInformationGrid = CreateFieldGrid(3);

            // Name
            tuneInformationGrid.Children.Add(CreateFieldLabel("Name", nameTextbox), 0, 0);
            tuneInformationGrid.Children.Add(nameTextbox, 1, 3, 0, 1);

            // Model
            tuneInformationGrid.Children.Add(CreateFieldLabel("Model", modelTextbox), 0, 1);
            tuneInformationGrid.Children.Add(modelTextbox, 1, 3, 1, 2);

            // Engine
            tuneInformationGrid.Children.Add(CreateFieldLabel("Engine", engineTextbox), 0, 2);
            tuneInformationGrid.Children.Add(engineTextbox, 1, 3, 2, 3);

            verticalScroller = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        CreateSection("Engine Information", engineInformationGrid),
                        CreateSection("Tune/Map Information", tuneInformationGrid)
                    }
                },
            };

            var bodyStackLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Children = { verticalScroller }
            };
            AbsoluteLayout.SetLayoutBounds(bodyStackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bodyStackLayout, AbsoluteLayoutFlags.All);

            // Text changed events
            nameTextbox.TextChanged += nameTextbox_TextChanged;
            modelTextbox.TextChanged += modelTextbox_TextChanged;
            engineTextbox.TextChanged += engineTextbox_TextChanged;

            // Cylinders drop-down
            cylindersTypeComboBox.SelectedIndexChanged += cylindersTypeComboBox_SelectedIndexChanged;

            // Dual map selection drop-down
            dualMapSelectionComboBox.SelectedIndexChanged += dualMapSelectionComboBox_SelectedIndexChanged;

            // Two strike engine checkbox
            twoStrikeEngineCheckbox.CheckedChanged += twoStrikeEngineCheckbox_CheckedChanged;

            // RPM numeric up/down
            engineConfigurationRPMRangeNumericUpDown.ValueChanged += engineConfigurationRPMRangeNumericUpDown_ValueChanged;

            // Engine shut down drop-down
            engineShutdownTypeComboBox.SelectedIndexChanged += engineShutdownTypeComboBox_SelectedIndexChanged;

            // Loading overlay
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = (Color)Application.Current.Resources["Primary"]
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
                    new RowDefinition { Height = GridLength.Auto },
                }
            };
            loadingGrid.Children.Add(loadingIndicator, 0, 0);
            loadingGrid.Children.Add(loadingMessageLabel, 0, 1);

            var loadingStackLayout = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9,
                Children = { loadingGrid }
            };
            loadingStackLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingStackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingStackLayout, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children =
                {
                    bodyStackLayout,
                    loadingStackLayout
                }
            };
        }
    }
}
