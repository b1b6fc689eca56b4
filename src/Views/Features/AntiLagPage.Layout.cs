/*
 * Builds the anti-lag settings page in code: a title bar with a tappable connection icon, a framed
 * seven-row settings grid inside a scroll view, and a loading overlay stacked over it in an
 * absolute layout. InitializeComponent creates the named controls first, because the row helpers
 * bind other labels to them as binding sources. Each row's labels mirror its control's visibility
 * and enabled state, so hiding or disabling the control affects the whole row. Column widths, the
 * status icon and the loading state come from the page's binding context.
 */
using System;
using MyApp.Helpers;
using Xamarin.Forms;

namespace MyApp.Views.Features
{
    public partial class AntiLagPage : ContentPage
    {
        private Label title;
        private Image connectionStatusImage;
        private ScrollView verticalScroller;
        private CheckBox antiLagEnabledCheckbox;
        private Label creditLabel;
        private Stepper antilagMinRPMNumericUpDown;
        private Stepper antiLagTPSCutNumericUpDown;
        private Stepper antiLagMapVacuumFuelCutOffNumericUpDown;
        private Stepper antiLagSparkTimingNumericUpDown;
        private Stepper antiLagFuelEnrichmentNumericUpDown;
        private Label antiLagDriverOutputValueLabel;

        private void InitializeComponent()
        {
            title = new Label { StyleId = "title" };
            connectionStatusImage = new Image { StyleId = "connectionStatusImage" };
            verticalScroller = new ScrollView { StyleId = "verticalScroller" };
            antiLagEnabledCheckbox = new CheckBox { StyleId = "antiLagEnabledCheckbox" };
            creditLabel = new Label { StyleId = "creditLabel" };
            antilagMinRPMNumericUpDown = new Stepper { StyleId = "antilagMinRPMNumericUpDown" };
            antiLagTPSCutNumericUpDown = new Stepper { StyleId = "antiLagTPSCutNumericUpDown" };
            antiLagMapVacuumFuelCutOffNumericUpDown = new Stepper { StyleId = "antiLagMapVacuumFuelCutOffNumericUpDown" };
            antiLagSparkTimingNumericUpDown = new Stepper { StyleId = "antiLagSparkTimingNumericUpDown" };
            antiLagFuelEnrichmentNumericUpDown = new Stepper { StyleId = "antiLagFuelEnrichmentNumericUpDown" };
            antiLagDriverOutputValueLabel = new Label { StyleId = "antiLagDriverOutputValueLabel" };

            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            // Title bar
            var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };
            title.Text = "Anti-Lag Settings";
            title.HorizontalOptions = LayoutOptions.StartAndExpand;
            title.VerticalOptions = LayoutOptions.Center;
            title.Margin = new Thickness(5.0);
            title.SetAppThemeColor(Label.TextColorProperty, ResourceColor("LightHeaderLabelColor"), ResourceColor("DarkHeaderLabelColor"));
            title.FontSize = 14.0;
            titleView.Children.Add(title);

            connectionStatusImage.SetBinding(Image.SourceProperty, new Binding("IconIndicator"));
            connectionStatusImage.HorizontalOptions = LayoutOptions.End;
            connectionStatusImage.VerticalOptions = LayoutOptions.Center;
            connectionStatusImage.IsAnimationPlaying = true;
            connectionStatusImage.Margin = new Thickness(5.0);
            connectionStatusImage.HeightRequest = 35.0;
            var flashWriteTap = new TapGestureRecognizer();
            flashWriteTap.Tapped += flashWrite_Tapped;
            flashWriteTap.NumberOfTapsRequired = 1;
            connectionStatusImage.GestureRecognizers.Add(flashWriteTap);
            titleView.Children.Add(connectionStatusImage);
            Shell.SetTitleView(this, titleView);

            // Main content
            var mainLayout = new StackLayout { Padding = new Thickness(10.0, 10.0, 10.0, 10.0) };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0.0, 0.0, 1.0, 1.0));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            verticalScroller.Orientation = ScrollOrientation.Vertical;
            verticalScroller.IsClippedToBounds = false;
            verticalScroller.VerticalOptions = LayoutOptions.FillAndExpand;

            var frame = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 5f,
                Padding = new Thickness(8.0)
            };

            var frameContent = new StackLayout();
            var headerLabel = new Label
            {
                Text = "Anti Lag",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("Primary")
            };
            frameContent.Children.Add(headerLabel);
            frameContent.Children.Add(new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 2.0,
                HorizontalOptions = LayoutOptions.Fill
            });

            var grid = new Grid();
            for (int i = 0; i < 7; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            var nameColumn = new ColumnDefinition();
            nameColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("NameColumnWidth"));
            grid.ColumnDefinitions.Add(nameColumn);
            var valueColumn = new ColumnDefinition();
            valueColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("ValueColumnWidth"));
            grid.ColumnDefinitions.Add(valueColumn);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Enabled row
            grid.Children.Add(CreateNameLabel(0, "Enabled", antiLagEnabledCheckbox));

            Grid.SetRow(antiLagEnabledCheckbox, 0);
            Grid.SetColumn(antiLagEnabledCheckbox, 1);
            Grid.SetColumnSpan(antiLagEnabledCheckbox, 2);
            antiLagEnabledCheckbox.IsChecked = true;
            antiLagEnabledCheckbox.HorizontalOptions = LayoutOptions.Start;
            antiLagEnabledCheckbox.VerticalOptions = LayoutOptions.CenterAndExpand;
            antiLagEnabledCheckbox.CheckedChanged += antiLagEnabledCheckbox_CheckedChanged;
            grid.Children.Add(antiLagEnabledCheckbox);

            var warningImage = new Image
            {
                Source = ImageSource.FromFile("icon_warning.png"),
                Margin = new Thickness(40.0, 0.0, 0.0, 0.0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                HeightRequest = 25.0
            };
            Grid.SetRow(warningImage, 0);
            Grid.SetColumn(warningImage, 1);
            Grid.SetColumnSpan(warningImage, 2);
            grid.Children.Add(warningImage);

            Grid.SetRow(creditLabel, 0);
            Grid.SetColumn(creditLabel, 1);
            Grid.SetColumnSpan(creditLabel, 2);
            creditLabel.Margin = new Thickness(75.0, 0.0, 0.0, 0.0);
            creditLabel.Text = "3 Cr";
            creditLabel.TextColor = Color.Red;
            creditLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: antiLagEnabledCheckbox));
            creditLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: antiLagEnabledCheckbox));
            creditLabel.VerticalTextAlignment = TextAlignment.Center;
            creditLabel.HorizontalTextAlignment = TextAlignment.Start;
            grid.Children.Add(creditLabel);

            // Setting rows
            AddSettingRow(grid, 1, "RPM >", antilagMinRPMNumericUpDown, "{0:F0} RPM", 0.0, 255000.0, 100.0, antilagMinRPMNumericUpDown_ValueChanged);
            AddSettingRow(grid, 2, "TPS <", antiLagTPSCutNumericUpDown, "{0:F0}%", 0.0, 255.0, 1.0, antiLagTPSCutNumericUpDown_ValueChanged);
            AddSettingRow(grid, 3, "MAP <", antiLagMapVacuumFuelCutOffNumericUpDown, "{0:F2} Bar", 0.0, 25.0, 0.01, antiLagMapVacuumFuelCutOffNumericUpDown_ValueChanged);
            AddSettingRow(grid, 4, "Timing", antiLagSparkTimingNumericUpDown, "{0:F0} °BTDC", -140.0, 255.0, 1.0, antiLagSparkTimingNumericUpDown_ValueChanged);
            AddSettingRow(grid, 5, "Fuel Enrichment", antiLagFuelEnrichmentNumericUpDown, "{0:F0}%", 0.0, 255.0, 1.0, antiLagFuelEnrichmentNumericUpDown_ValueChanged);

            // Driver output row
            grid.Children.Add(CreateNameLabel(6, "Driver Output", antiLagDriverOutputValueLabel));

            Grid.SetRow(antiLagDriverOutputValueLabel, 6);
            Grid.SetColumn(antiLagDriverOutputValueLabel, 1);
            Grid.SetColumnSpan(antiLagDriverOutputValueLabel, 2);
            antiLagDriverOutputValueLabel.Text = "GP Output 1";
            antiLagDriverOutputValueLabel.TextColor = Color.Red;
            antiLagDriverOutputValueLabel.VerticalOptions = LayoutOptions.Center;
            antiLagDriverOutputValueLabel.HorizontalOptions = LayoutOptions.Start;
            grid.Children.Add(antiLagDriverOutputValueLabel);

            frameContent.Children.Add(grid);
            frame.Content = frameContent;

            var scrollContent = new StackLayout();
            scrollContent.Children.Add(frame);
            verticalScroller.Content = scrollContent;
            mainLayout.Children.Add(verticalScroller);

            // Loading overlay
            var loadingOverlay = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9
            };
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLoadingIndicator"));
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0.0, 0.0, 1.0, 1.0));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);

            var loadingGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = ResourceColor("Primary")
            };
            Grid.SetRow(activityIndicator, 0);
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("ShowLoadingIndicator"));
            loadingGrid.Children.Add(activityIndicator);

            var loadingMessageLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            Grid.SetRow(loadingMessageLabel, 1);
            loadingMessageLabel.SetBinding(Label.TextProperty, new Binding("LoadingIndicatorMessage"));
            loadingGrid.Children.Add(loadingMessageLabel);

            loadingOverlay.Children.Add(loadingGrid);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainLayout);
            rootLayout.Children.Add(loadingOverlay);
            Content = rootLayout;
        }

        /// <summary>
        /// Lays out one row: the name in column 0, the formatted value in column 1 and the stepper
        /// in column 2.
        /// </summary>
        private void AddSettingRow(Grid grid, int row, string name, Stepper stepper, string valueFormat, double minimum, double maximum, double increment, EventHandler<ValueChangedEventArgs> valueChanged)
        {
            grid.Children.Add(CreateNameLabel(row, name, stepper));

            // BindingContext is the stepper, so the "Value" binding reads the stepper's Value; for
            // example, 0.25 with "{0:F2} Bar" shows "0.25 Bar".
            var valueLabel = new Label
            {
                TextColor = ResourceColor("Primary"),
                BindingContext = stepper,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(valueLabel, row);
            Grid.SetColumn(valueLabel, 1);
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: valueFormat));
            valueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: stepper));
            valueLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: stepper));
            valueLabel.SetBinding(Label.HorizontalTextAlignmentProperty, new Binding("ValueColumnHorizontalTextAlignment"));
            grid.Children.Add(valueLabel);

            Grid.SetRow(stepper, row);
            Grid.SetColumn(stepper, 2);
            stepper.Minimum = minimum;
            stepper.Maximum = maximum;
            stepper.Increment = increment;
            stepper.VerticalOptions = LayoutOptions.Center;
            stepper.HorizontalOptions = LayoutOptions.End;
            // The handler is attached after the limits are set, so any change to Value while they
            // are applied does not reach it.
            stepper.ValueChanged += valueChanged;
            grid.Children.Add(stepper);
        }

        private static Label CreateNameLabel(int row, string text, VisualElement source)
        {
            var label = new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: source));
            label.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: source));
            return label;
        }

        private static Color ResourceColor(string key)
        {
            // The cast assumes the resource under this key is a Color.
            return (Color)Application.Current.Resources[key];
        }
    }
}
