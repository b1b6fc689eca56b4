/*
 * Builds the graph page in code: a title bar shown as the Shell title view, a landscape grid with
 * the chart and tuning controls, a portrait rotation hint, and a loading overlay over both. The
 * reset and tune-menu icons bind their visibility to the landscape grid. The helpers below build
 * the chart series, tap-wired images and brushes.
 */
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    public partial class WaterTempCompGraphPage : ContentPage
    {
        /// <summary>
        /// The overlay is added to the root after mainLayout so it draws above it, and both use
        /// proportional bounds 0,0,1,1 to fill the page.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            this.SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            horizontalGridView = new Grid
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            verticalGridView = new Grid
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Title bar
            var titleBar = new StackLayout { Orientation = StackOrientation.Horizontal };

            title = new Label
            {
                Text = "Water Temperature Compensation Graph",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                FontSize = 14
            };
            title.SetAppThemeColor(Label.TextColorProperty,
                (Color)Application.Current.Resources["LightHeaderLabelColor"],
                (Color)Application.Current.Resources["DarkHeaderLabelColor"]);
            titleBar.Children.Add(title);

            var resetImage = new Image
            {
                Source = "icon_reset.png",
                StyleId = "initialiseGraphImage",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 100, 5),
                HeightRequest = 35
            };
            resetImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: horizontalGridView));
            resetImage.GestureRecognizers.Add(CreateTap(initialiseGraph_Tapped));
            titleBar.Children.Add(resetImage);

            var tuneMenuImage = new Image
            {
                Source = "icon_tunemenu.png",
                StyleId = "tuneMenuImage",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            tuneMenuImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: horizontalGridView));
            tuneMenuImage.GestureRecognizers.Add(CreateTap(tuneMenu_Tapped));
            titleBar.Children.Add(tuneMenuImage);

            connectionStatusImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            connectionStatusImage.GestureRecognizers.Add(CreateTap(flashWrite_Tapped));
            titleBar.Children.Add(connectionStatusImage);

            Shell.SetTitleView(this, titleBar);

            // Page content
            var mainLayout = new StackLayout { Margin = new Thickness(5) };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            horizontalGridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            horizontalGridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            horizontalGridView.ColumnDefinitions.Add(new ColumnDefinition());
            var tuneOptionsColumn = new ColumnDefinition();
            tuneOptionsColumn.SetBinding(ColumnDefinition.WidthProperty, "GraphTuneOptionsSize");
            horizontalGridView.ColumnDefinitions.Add(tuneOptionsColumn);

            var infoBackground = new BoxView { CornerRadius = new CornerRadius(5) };
            Grid.SetRow(infoBackground, 1);
            horizontalGridView.Children.Add(infoBackground);

            var infoGrid = new Grid();
            Grid.SetRow(infoGrid, 1);
            infoGrid.RowDefinitions.Add(new RowDefinition());
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });

            infoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 10
            };
            Grid.SetRow(infoLabel, 0);
            Grid.SetColumn(infoLabel, 0);
            infoGrid.Children.Add(infoLabel);

            fuelingImage = new Image
            {
                Source = "icon_chartfueling.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(fuelingImage, 2);
            Grid.SetRow(fuelingImage, 0);
            fuelingImage.GestureRecognizers.Add(CreateTap(fuelingImage_Tapped));
            infoGrid.Children.Add(fuelingImage);

            timingImage = new Image
            {
                Source = "icon_charttimer.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(timingImage, 3);
            Grid.SetRow(timingImage, 0);
            timingImage.GestureRecognizers.Add(CreateTap(timingImage_Tapped));
            infoGrid.Children.Add(timingImage);

            horizontalGridView.Children.Add(infoGrid);

            var chartBackground = new BoxView { CornerRadius = new CornerRadius(5) };
            Grid.SetColumn(chartBackground, 0);
            Grid.SetRow(chartBackground, 0);
            horizontalGridView.Children.Add(chartBackground);

            // Chart
            chart = new XamDataChart();
            Grid.SetColumn(chart, 0);
            Grid.SetRow(chart, 0);

            XAxis = new NumericXAxis
            {
                MaximumValue = 140,
                MinimumValue = -40,
                Interval = 10
            };
            YAxis = new NumericYAxis
            {
                MaximumValue = 100,
                MinimumValue = -50,
                Interval = 10
            };

            XAxis.SetValue(Axis.CrossingValueProperty, "0");
            XAxis.CrossingAxis = YAxis;
            XAxis.SetValue(Axis.StrokeProperty, ParseBrush("Black"));
            XAxis.SetValue(Axis.TitleProperty, "Temperature °C");
            chart.Axes.Add(XAxis);

            YAxis.SetValue(Axis.TitleProperty, "Fuel Timing Compensation");
            chart.Axes.Add(YAxis);

            dataTimingSeries = CreateMarkerSeries("Red");
            chart.Series.Add(dataTimingSeries);

            dataFuelSeries = CreateMarkerSeries("Blue");
            chart.Series.Add(dataFuelSeries);

            adjustmentOverLay = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 4
            };
            adjustmentOverLay.SetValue(Series.BrushProperty, ParseBrush("LimeGreen"));
            chart.Series.Add(adjustmentOverLay);

            realTimeOverLay = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 4
            };
            realTimeOverLay.SetValue(Series.BrushProperty, ParseBrush("Teal"));
            realTimeOverLay.SetBinding(Series.ItemsSourceProperty, "WaterTempRealtimeOverlayList");
            chart.Series.Add(realTimeOverLay);

            horizontalGridView.Children.Add(chart);

            // Tune options panel
            var optionsBackground = new BoxView { CornerRadius = new CornerRadius(5) };
            Grid.SetColumn(optionsBackground, 1);
            Grid.SetRow(optionsBackground, 0);
            Grid.SetRowSpan(optionsBackground, 2);
            horizontalGridView.Children.Add(optionsBackground);

            var optionsGrid = new Grid { Margin = new Thickness(5, 5, 5, 5) };
            Grid.SetColumn(optionsGrid, 1);
            Grid.SetRow(optionsGrid, 0);
            Grid.SetRowSpan(optionsGrid, 2);
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var showHideGrid = new Grid();
            Grid.SetRow(showHideGrid, 0);
            Grid.SetColumnSpan(showHideGrid, 3);
            showHideGrid.RowDefinitions.Add(new RowDefinition());
            showHideGrid.ColumnDefinitions.Add(new ColumnDefinition());
            showHideGrid.ColumnDefinitions.Add(new ColumnDefinition());
            showHideGrid.ColumnDefinitions.Add(new ColumnDefinition());

            showHideImage = new Image
            {
                Source = "icon_showall.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(showHideImage, 0);
            Grid.SetRow(showHideImage, 0);
            showHideImage.GestureRecognizers.Add(CreateTap(showHideImage_Tapped));
            showHideGrid.Children.Add(showHideImage);
            optionsGrid.Children.Add(showHideGrid);

            tuningModePicker = new Picker
            {
                Title = "Tuning Mode",
                ItemsSource = new string[] { "Easy Tune Off", "Tune All", "Tune All Left", "Tune All Right", "Initialise" }
            };
            Grid.SetRow(tuningModePicker, 2);
            Grid.SetColumnSpan(tuningModePicker, 3);
            tuningModePicker.SelectedIndexChanged += tuningModePicker_SelectedIndexChanged;
            optionsGrid.Children.Add(tuningModePicker);

            optionsGrid.Children.Add(CreateArrowImage("icon_arrowUp.png", 1, 4, tuneUp_Tapped));
            optionsGrid.Children.Add(CreateArrowImage("icon_arrowdown.png", 1, 5, tuneDown_Tapped));
            optionsGrid.Children.Add(CreateArrowImage("icon_arrowleft.png", 0, 5, tuneLeft_Tapped));
            optionsGrid.Children.Add(CreateArrowImage("icon_arrowright.png", 2, 5, tuneRight_Tapped));

            horizontalGridView.Children.Add(optionsGrid);
            mainLayout.Children.Add(horizontalGridView);

            // Portrait hint
            var rotateLabel = new Label
            {
                Text = "Please switch to horizontal view to have access to the graph!",
                TextColor = (Color)Application.Current.Resources["Primary"],
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 25, 0, 0)
            };
            verticalGridView.Children.Add(rotateLabel);

            rotateDeviceImage = new Image
            {
                Source = "gif_rotatedevice.gif",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = false,
                HeightRequest = 250
            };
            verticalGridView.Children.Add(rotateDeviceImage);
            mainLayout.Children.Add(verticalGridView);

            // Loading overlay
            var loadingLayout = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9
            };
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingLayout, AbsoluteLayoutFlags.All);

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
                Color = (Color)Application.Current.Resources["Primary"]
            };
            Grid.SetRow(activityIndicator, 0);
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoadingIndicator");
            loadingGrid.Children.Add(activityIndicator);

            var loadingLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            Grid.SetRow(loadingLabel, 1);
            loadingLabel.SetBinding(Label.TextProperty, "LoadingIndicatorMessage");
            loadingGrid.Children.Add(loadingLabel);

            loadingLayout.Children.Add(loadingGrid);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainLayout);
            rootLayout.Children.Add(loadingLayout);

            Content = rootLayout;
        }

        private ScatterLineSeries CreateMarkerSeries(string color)
        {
            // Reads the XAxis and YAxis fields, so it must run after both axes exist, as it does
            // in InitializeComponent.
            var series = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                MarkerType = MarkerType.Circle,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 1
            };
            series.SetValue(MarkerSeries.MarkerBrushProperty, ParseBrush(color));
            series.SetValue(Series.BrushProperty, ParseBrush(color));
            series.SetValue(MarkerSeries.MarkerOutlineProperty, ParseBrush(color));
            return series;
        }

        private static Image CreateArrowImage(string source, int column, int row, EventHandler tapped)
        {
            // StyleId comes from the handler's name, so tuneUp_Tapped yields tuneUpImage.
            var image = new Image
            {
                Source = source,
                StyleId = tapped.Method.Name.Replace("_Tapped", "Image"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(image, column);
            Grid.SetRow(image, row);
            image.GestureRecognizers.Add(CreateTap(tapped));
            return image;
        }

        private static TapGestureRecognizer CreateTap(EventHandler tapped)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            return tap;
        }

        private static object ParseBrush(string value)
        {
            // Turns a colour name such as "Red" into an Infragistics brush object.
            return new Infragistics.XamarinForms.BrushTypeConverter().ConvertFromInvariantString(value);
        }
    }
}
