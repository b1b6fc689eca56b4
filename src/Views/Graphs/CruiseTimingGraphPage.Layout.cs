/*
 * Builds the page in code: chart with tuning controls, portrait rotate hint, and loading overlay.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.ViewModels;
using MyApp.Services;
using MyApp.Helpers;
using Infragistics.XamarinForms.Controls.Charts;

namespace MyApp.Views.Graphs
{
    public partial class CruiseTimingGraphPage : ContentPage
    {
        /// <summary>
        /// The loading overlay is added to the root last, so it draws over the main layout.
        /// </summary>
        private void InitializeComponent()
        {
            var brushConverter = new Infragistics.XamarinForms.BrushTypeConverter();

            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            horizontalGridView = new Grid
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Title bar
            var titleBar = new StackLayout { Orientation = StackOrientation.Horizontal };

            title = new Label
            {
                Text = "Cruise Timing Graph (RPM)",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5)
            };
            title.SetOnAppTheme<object>(Label.TextColorProperty,
                Application.Current.Resources["LightHeaderLabelColor"],
                Application.Current.Resources["DarkHeaderLabelColor"]);
            title.FontSize = 14;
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
            var resetTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            resetTap.Tapped += initialiseGraph_Tapped;
            resetImage.GestureRecognizers.Add(resetTap);
            titleBar.Children.Add(resetImage);

            var tuneMenuImage = new Image
            {
                Source = "icon_tunemenu.png",
                StyleId = "tuneMenuImage",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5)
            };
            tuneMenuImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: horizontalGridView));
            tuneMenuImage.HeightRequest = 35;
            var tuneMenuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tuneMenuTap.Tapped += tuneMenu_Tapped;
            tuneMenuImage.GestureRecognizers.Add(tuneMenuTap);
            titleBar.Children.Add(tuneMenuImage);

            connectionStatusImage = new Image();
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            connectionStatusImage.HorizontalOptions = LayoutOptions.End;
            connectionStatusImage.VerticalOptions = LayoutOptions.Center;
            connectionStatusImage.IsAnimationPlaying = true;
            connectionStatusImage.Margin = new Thickness(5);
            connectionStatusImage.HeightRequest = 35;
            var flashWriteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            flashWriteTap.Tapped += flashWrite_Tapped;
            connectionStatusImage.GestureRecognizers.Add(flashWriteTap);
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

            var infoBackground = new BoxView { CornerRadius = 5 };
            Grid.SetRow(infoBackground, 1);
            horizontalGridView.Children.Add(infoBackground);

            // Info bar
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

            manifoldPressureLowImage = new Image
            {
                Source = "icon_bluearrowdown.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(manifoldPressureLowImage, 2);
            Grid.SetRow(manifoldPressureLowImage, 0);
            var lowPressureTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            lowPressureTap.Tapped += lowPressure_Tapped;
            manifoldPressureLowImage.GestureRecognizers.Add(lowPressureTap);
            infoGrid.Children.Add(manifoldPressureLowImage);

            manifoldPressureHighImage = new Image
            {
                Source = "icon_redarrowup.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(manifoldPressureHighImage, 3);
            Grid.SetRow(manifoldPressureHighImage, 0);
            var highPressureTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            highPressureTap.Tapped += highPressure_Tapped;
            manifoldPressureHighImage.GestureRecognizers.Add(highPressureTap);
            infoGrid.Children.Add(manifoldPressureHighImage);

            horizontalGridView.Children.Add(infoGrid);

            var chartBackground = new BoxView { CornerRadius = 5 };
            Grid.SetColumn(chartBackground, 0);
            Grid.SetRow(chartBackground, 0);
            horizontalGridView.Children.Add(chartBackground);

            // Chart
            chart = new XamDataChart();
            Grid.SetColumn(chart, 0);
            Grid.SetRow(chart, 0);

            XAxis = new NumericXAxis
            {
                MaximumValue = 100,
                MinimumValue = 0,
                Interval = 5,
                CrossingValue = "0"
            };
            YAxis = new NumericYAxis();
            XAxis.CrossingAxis = YAxis;
            XAxis.SetValue(Axis.StrokeProperty, brushConverter.ConvertFromInvariantString("Black"));
            XAxis.Title = "Map Range (Bar) %";
            chart.Axes.Add(XAxis);

            YAxis.MaximumValue = 25;
            YAxis.MinimumValue = -15;
            YAxis.Interval = 5;
            YAxis.Title = "Timing Compensation °";
            chart.Axes.Add(YAxis);

            lowPressureSeries = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis
            };
            lowPressureSeries.SetValue(MarkerSeries.MarkerBrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
            lowPressureSeries.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("blue"));
            lowPressureSeries.SetValue(MarkerSeries.MarkerOutlineProperty, brushConverter.ConvertFromInvariantString("Blue"));
            lowPressureSeries.MarkerType = MarkerType.Circle;
            lowPressureSeries.XMemberPath = "X";
            lowPressureSeries.YMemberPath = "Y";
            lowPressureSeries.Thickness = 1;
            chart.Series.Add(lowPressureSeries);

            highPressureSeries = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis
            };
            highPressureSeries.SetValue(MarkerSeries.MarkerBrushProperty, brushConverter.ConvertFromInvariantString("Red"));
            highPressureSeries.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Red"));
            highPressureSeries.SetValue(MarkerSeries.MarkerOutlineProperty, brushConverter.ConvertFromInvariantString("Red"));
            highPressureSeries.MarkerType = MarkerType.Circle;
            highPressureSeries.XMemberPath = "X";
            highPressureSeries.YMemberPath = "Y";
            highPressureSeries.Thickness = 1;
            chart.Series.Add(highPressureSeries);

            adjustmentOverLay = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                XMemberPath = "X"
            };
            adjustmentOverLay.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("LimeGreen"));
            adjustmentOverLay.YMemberPath = "Y";
            adjustmentOverLay.Thickness = 4;
            chart.Series.Add(adjustmentOverLay);

            realTimeOverLay = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                XMemberPath = "X"
            };
            realTimeOverLay.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Olive"));
            realTimeOverLay.YMemberPath = "Y";
            realTimeOverLay.Thickness = 4;
            realTimeOverLay.SetBinding(Series.ItemsSourceProperty, "MAPRealtimeOverlayList");
            chart.Series.Add(realTimeOverLay);

            horizontalGridView.Children.Add(chart);

            var tuneBackground = new BoxView { CornerRadius = 5 };
            Grid.SetColumn(tuneBackground, 1);
            Grid.SetRow(tuneBackground, 0);
            Grid.SetRowSpan(tuneBackground, 2);
            horizontalGridView.Children.Add(tuneBackground);

            // Tuning controls
            var tuneGrid = new Grid { Margin = new Thickness(5, 5, 5, 5) };
            Grid.SetColumn(tuneGrid, 1);
            Grid.SetRow(tuneGrid, 0);
            Grid.SetRowSpan(tuneGrid, 2);
            tuneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tuneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tuneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tuneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tuneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tuneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tuneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tuneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tuneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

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
            var showHideTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            showHideTap.Tapped += showHideImage_Tapped;
            showHideImage.GestureRecognizers.Add(showHideTap);
            showHideGrid.Children.Add(showHideImage);
            tuneGrid.Children.Add(showHideGrid);

            tuningModePicker = new Picker { Title = "Tuning Mode" };
            Grid.SetRow(tuningModePicker, 2);
            Grid.SetColumnSpan(tuningModePicker, 3);
            tuningModePicker.SelectedIndexChanged += tuningModePicker_SelectedIndexChanged;
            tuningModePicker.ItemsSource = new string[]
            {
                "Easy Tune Off",
                "Tune All",
                "Tune All Left",
                "Tune All Right",
                "Initialise"
            };
            tuneGrid.Children.Add(tuningModePicker);

            var tuneUpImage = new Image
            {
                Source = "icon_arrowUp.png",
                StyleId = "tuneUpImage",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(tuneUpImage, 1);
            Grid.SetRow(tuneUpImage, 4);
            var tuneUpTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tuneUpTap.Tapped += tuneUp_Tapped;
            tuneUpImage.GestureRecognizers.Add(tuneUpTap);
            tuneGrid.Children.Add(tuneUpImage);

            var tuneDownImage = new Image
            {
                Source = "icon_arrowdown.png",
                StyleId = "tuneDownImage",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(tuneDownImage, 1);
            Grid.SetRow(tuneDownImage, 5);
            var tuneDownTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tuneDownTap.Tapped += tuneDown_Tapped;
            tuneDownImage.GestureRecognizers.Add(tuneDownTap);
            tuneGrid.Children.Add(tuneDownImage);

            var tuneLeftImage = new Image
            {
                Source = "icon_arrowleft.png",
                StyleId = "tuneLeftImage",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(tuneLeftImage, 0);
            Grid.SetRow(tuneLeftImage, 5);
            var tuneLeftTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tuneLeftTap.Tapped += tuneLeft_Tapped;
            tuneLeftImage.GestureRecognizers.Add(tuneLeftTap);
            tuneGrid.Children.Add(tuneLeftImage);

            var tuneRightImage = new Image
            {
                Source = "icon_arrowright.png",
                StyleId = "tuneRightImage",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(tuneRightImage, 2);
            Grid.SetRow(tuneRightImage, 5);
            var tuneRightTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tuneRightTap.Tapped += tuneRight_Tapped;
            tuneRightImage.GestureRecognizers.Add(tuneRightTap);
            tuneGrid.Children.Add(tuneRightImage);

            horizontalGridView.Children.Add(tuneGrid);
            mainLayout.Children.Add(horizontalGridView);

            // Portrait hint
            verticalGridView = new Grid
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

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
            var loadingLayout = new StackLayout();
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingLayout, AbsoluteLayoutFlags.All);
            loadingLayout.BackgroundColor = Color.Gray;
            loadingLayout.Opacity = 0.9;

            var loadingGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var activityIndicator = new ActivityIndicator();
            Grid.SetRow(activityIndicator, 0);
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoadingIndicator");
            activityIndicator.HorizontalOptions = LayoutOptions.Center;
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.Color = (Color)Application.Current.Resources["Primary"];
            loadingGrid.Children.Add(activityIndicator);

            var loadingLabel = new Label();
            Grid.SetRow(loadingLabel, 1);
            loadingLabel.SetBinding(Label.TextProperty, "LoadingIndicatorMessage");
            loadingLabel.HorizontalOptions = LayoutOptions.Center;
            loadingLabel.VerticalOptions = LayoutOptions.Center;
            loadingLabel.TextColor = Color.White;
            loadingGrid.Children.Add(loadingLabel);

            loadingLayout.Children.Add(loadingGrid);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainLayout);
            rootLayout.Children.Add(loadingLayout);

            Content = rootLayout;
        }
    }

}
