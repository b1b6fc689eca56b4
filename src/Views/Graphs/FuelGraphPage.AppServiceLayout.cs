/*
 * Builds the fuel RPM-compensation graph page in code and binds it to the shared
 * AppService.FuelGraphVM, which supplies the connection icon, the tune-options column width, the
 * real-time overlay points and the loading state. The page starts with the rotate-device prompt
 * visible and the graph grid hidden; the display-change handler here only logs. Legend dots,
 * arrows and the picker forward taps to the view model as strings or indexes. Showing and hiding
 * of series is done locally by comparing image file names, so the icon file names act as shared
 * state between the view model and this page.
 */
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Helpers;
using MyApp.Services;
using MyApp.Services.BluetoothConnection;
using MyApp.Services.UpdateInfoService;
using MyApp.ViewModels.Graphs;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    public partial class FuelGraphPage : ContentPage
    {

        #region FIELDS

        private Label title;
        private Image connectionStatusImage;
        private Grid horizontalGridView;
        private Label infoLabel;
        /// <summary>
        /// Each legend dot's Source is later compared against its original file name to decide
        /// whether the matching curve series stays visible.
        /// </summary>
        private Image fuelRPMCompesationLowImage;
        private Image fuelRPMCompesationLowCruiseImage;
        private Image fuelRPMCompesationCruiseImage;
        private Image fuelRPMCompesationHighCruiseImage;
        private Image fuelRPMCompesationWOTImage;
        private XamDataChart chart;
        private NumericXAxis XAxis;
        private NumericYAxis YAxis;
        /// <summary>
        /// Five curve series drawn with markers, one per compensation range, in the same colours as
        /// the legend dots.
        /// </summary>
        private ScatterLineSeries lowSeries;
        private ScatterLineSeries lowCruiseSeries;
        private ScatterLineSeries cruiseSeries;
        private ScatterLineSeries highCruiseSeries;
        private ScatterLineSeries wotSeries;
        /// <summary>
        /// The two overlay series are thick lines without markers; only realTimeOverLay has its
        /// points bound to the view model.
        /// </summary>
        private ScatterLineSeries adjustmentOverLay;
        private ScatterLineSeries realTimeOverLay;
        private Image showHideImage;
        private Picker tuningModePicker;
        private Grid verticalGridView;
        private Image rotateDeviceImage;

        #endregion FIELDS

        #region CONSTRUCTORS

        public FuelGraphPage()
        {

            // This is the hand-written layout method below, not generated markup; its bindings
            // resolve once BindingContext is assigned on the next lines.
            InitializeComponent();
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            BindingContext = AppService.FuelGraphVM;

        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DeviceDisplayInfoChangedEventArgs e)
        {
            // Serializes the new display info to JSON so the whole metrics object appears in one
            // log line.
            AppHelpers.PrintMessage($"{nameof(FuelGraphPage)}:{nameof(DeviceDisplay_MainDisplayInfoChanged)}: {JsonConvert.SerializeObject(e.DisplayInfo)}");
        }

        #endregion CONSTRUCTORS

        #region LAYOUT

        /// <summary>
        /// Lays out a two-column graph grid: the chart takes the star column and the tune controls
        /// take a column whose width is bound to GraphTuneOptionsSize. Row 1 holds a 25-high
        /// legend. The axes span 0–50 on X (RPM x 100) and −50 to 50 on Y. The reset and tune-menu
        /// icons follow the graph grid's IsVisible. A gray loading overlay is stacked above the
        /// main content in an AbsoluteLayout at proportional bounds (0,0,1,1). While loading, the
        /// Shell nav bar is hidden through the inverse converter.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            horizontalGridView = new Grid
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            //---Title bar
            title = new Label
            {
                Text = "Fuel Graph (Low) - RPM Compensation",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                FontSize = 14
            };
            title.SetAppThemeColor(Label.TextColorProperty,
                (Color)Application.Current.Resources["LightHeaderLabelColor"],
                (Color)Application.Current.Resources["DarkHeaderLabelColor"]);

            var resetImage = new Image
            {
                Source = "icon_reset.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 100, 5),
                HeightRequest = 35
            };
            resetImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: horizontalGridView));
            AddTap(resetImage, initialiseGraph_Tapped);

            var tuneMenuImage = new Image
            {
                Source = "icon_tunemenu.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            tuneMenuImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: horizontalGridView));
            AddTap(tuneMenuImage, tuneMenu_Tapped);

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

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { title, resetImage, tuneMenuImage, connectionStatusImage }
            };
            Shell.SetTitleView(this, titleView);

            //---Horizontal (graph) view
            horizontalGridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            horizontalGridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            horizontalGridView.ColumnDefinitions.Add(new ColumnDefinition());
            var tuneOptionsColumn = new ColumnDefinition();
            tuneOptionsColumn.SetBinding(ColumnDefinition.WidthProperty, "GraphTuneOptionsSize");
            horizontalGridView.ColumnDefinitions.Add(tuneOptionsColumn);

            var legendBackground = new BoxView { CornerRadius = 5 };
            Grid.SetRow(legendBackground, 1);
            horizontalGridView.Children.Add(legendBackground);

            var legendGrid = new Grid();
            Grid.SetRow(legendGrid, 1);
            legendGrid.RowDefinitions.Add(new RowDefinition());
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition());
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });

            infoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 10
            };
            Grid.SetRow(infoLabel, 0);
            Grid.SetColumn(infoLabel, 0);
            legendGrid.Children.Add(infoLabel);

            fuelRPMCompesationLowImage = CreateTapImage("icon_greendot.png", 2, 0, low_Tapped);
            legendGrid.Children.Add(fuelRPMCompesationLowImage);
            fuelRPMCompesationLowCruiseImage = CreateTapImage("icon_browndot.png", 3, 0, lowCruise_Tapped);
            legendGrid.Children.Add(fuelRPMCompesationLowCruiseImage);
            fuelRPMCompesationCruiseImage = CreateTapImage("icon_bluedot.png", 4, 0, cruise_Tapped);
            legendGrid.Children.Add(fuelRPMCompesationCruiseImage);
            fuelRPMCompesationHighCruiseImage = CreateTapImage("icon_orangedot.png", 5, 0, highCruise_Tapped);
            legendGrid.Children.Add(fuelRPMCompesationHighCruiseImage);
            fuelRPMCompesationWOTImage = CreateTapImage("icon_reddot.png", 6, 0, wot_Tapped);
            legendGrid.Children.Add(fuelRPMCompesationWOTImage);
            horizontalGridView.Children.Add(legendGrid);

            var chartBackground = new BoxView { CornerRadius = 5 };
            Grid.SetColumn(chartBackground, 0);
            Grid.SetRow(chartBackground, 0);
            horizontalGridView.Children.Add(chartBackground);

            //---Chart
            chart = new XamDataChart();
            Grid.SetColumn(chart, 0);
            Grid.SetRow(chart, 0);

            XAxis = new NumericXAxis();
            YAxis = new NumericYAxis();

            XAxis.MaximumValue = 50;
            XAxis.MinimumValue = 0;
            XAxis.Interval = 10;
            XAxis.SetValue(Axis.CrossingValueProperty, "0");
            XAxis.CrossingAxis = YAxis;
            XAxis.SetValue(Axis.StrokeProperty, ToBrush("Black"));
            XAxis.Title = "RPM x 100";
            chart.Axes.Add(XAxis);

            YAxis.MaximumValue = 50;
            YAxis.MinimumValue = -50;
            YAxis.Interval = 10;
            YAxis.Title = "Injection Compensation";
            chart.Axes.Add(YAxis);

            lowSeries = CreateScatterSeries("Green", 1, true);
            chart.Series.Add(lowSeries);
            lowCruiseSeries = CreateScatterSeries("Brown", 1, true);
            chart.Series.Add(lowCruiseSeries);
            cruiseSeries = CreateScatterSeries("Blue", 1, true);
            chart.Series.Add(cruiseSeries);
            highCruiseSeries = CreateScatterSeries("Orange", 1, true);
            chart.Series.Add(highCruiseSeries);
            wotSeries = CreateScatterSeries("Red", 1, true);
            chart.Series.Add(wotSeries);
            adjustmentOverLay = CreateScatterSeries("LimeGreen", 4, false);
            chart.Series.Add(adjustmentOverLay);
            realTimeOverLay = CreateScatterSeries("Green", 4, false);
            realTimeOverLay.SetBinding(Series.ItemsSourceProperty, "RPMRealtimeOverlayList");
            chart.Series.Add(realTimeOverLay);
            horizontalGridView.Children.Add(chart);

            var controlsBackground = new BoxView { CornerRadius = 5 };
            Grid.SetColumn(controlsBackground, 1);
            Grid.SetRow(controlsBackground, 0);
            Grid.SetRowSpan(controlsBackground, 2);
            horizontalGridView.Children.Add(controlsBackground);

            //---Tuning controls
            var controlsGrid = new Grid { Margin = new Thickness(5, 5, 5, 5) };
            Grid.SetColumn(controlsGrid, 1);
            Grid.SetRow(controlsGrid, 0);
            Grid.SetRowSpan(controlsGrid, 2);
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            controlsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            controlsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            controlsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var showHideGrid = new Grid();
            Grid.SetRow(showHideGrid, 0);
            Grid.SetColumnSpan(showHideGrid, 3);
            showHideGrid.RowDefinitions.Add(new RowDefinition());
            showHideGrid.ColumnDefinitions.Add(new ColumnDefinition());
            showHideGrid.ColumnDefinitions.Add(new ColumnDefinition());
            showHideGrid.ColumnDefinitions.Add(new ColumnDefinition());
            showHideImage = CreateTapImage("icon_showall.png", 0, 0, showHideImage_Tapped);
            showHideGrid.Children.Add(showHideImage);
            controlsGrid.Children.Add(showHideGrid);

            tuningModePicker = new Picker { Title = "Tuning Mode" };
            Grid.SetRow(tuningModePicker, 2);
            Grid.SetColumnSpan(tuningModePicker, 3);
            tuningModePicker.SelectedIndexChanged += tuningModePicker_SelectedIndexChanged;
            tuningModePicker.ItemsSource = new string[] { "Easy Tune Off", "Tune All", "Tune All Left", "Tune All Right", "Initialise" };
            controlsGrid.Children.Add(tuningModePicker);

            controlsGrid.Children.Add(CreateTapImage("icon_arrowUp.png", 1, 4, tuneUp_Tapped));
            controlsGrid.Children.Add(CreateTapImage("icon_arrowdown.png", 1, 5, tuneDown_Tapped));
            controlsGrid.Children.Add(CreateTapImage("icon_arrowleft.png", 0, 5, tuneLeft_Tapped));
            controlsGrid.Children.Add(CreateTapImage("icon_arrowright.png", 2, 5, tuneRight_Tapped));
            horizontalGridView.Children.Add(controlsGrid);

            //---Vertical (rotate device) view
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

            var mainStack = new StackLayout
            {
                Margin = new Thickness(5),
                Children = { horizontalGridView, verticalGridView }
            };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            //---Loading overlay
            var loadingStack = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9
            };
            loadingStack.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingStack, AbsoluteLayoutFlags.All);

            var loadingGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = (Color)Application.Current.Resources["Primary"]
            };
            Grid.SetRow(loadingIndicator, 0);
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoadingIndicator");
            loadingGrid.Children.Add(loadingIndicator);

            var loadingLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            Grid.SetRow(loadingLabel, 1);
            loadingLabel.SetBinding(Label.TextProperty, "LoadingIndicatorMessage");
            loadingGrid.Children.Add(loadingLabel);
            loadingStack.Children.Add(loadingGrid);

            Content = new AbsoluteLayout
            {
                Children = { mainStack, loadingStack }
            };
        }

        /// <summary>
        /// Uses the Infragistics brush converter to turn a colour name such as "Red" into a chart
        /// brush. Because the result is typed as object, callers apply it through SetValue.
        /// </summary>
        private static object ToBrush(string colorName)
        {
            return new Infragistics.XamarinForms.BrushTypeConverter().ConvertFromInvariantString(colorName);
        }

        /// <summary>
        /// Needs XAxis and YAxis to exist already, since every series shares them. Items in the
        /// bound source must expose X and Y properties. For example, ("Red", 1, true) gives a
        /// 1-wide red line with red circle markers, while the overlays use (colour, 4, false) for a
        /// thick line without markers.
        /// </summary>
        private ScatterLineSeries CreateScatterSeries(string brushColor, double thickness, bool withMarkers)
        {
            var series = new ScatterLineSeries();
            series.XAxis = XAxis;
            series.YAxis = YAxis;
            if (withMarkers)
            {
                series.SetValue(MarkerSeries.MarkerBrushProperty, ToBrush(brushColor));
                series.SetValue(MarkerSeries.MarkerOutlineProperty, ToBrush(brushColor));
                series.MarkerType = MarkerType.Circle;
            }
            series.SetValue(Series.BrushProperty, ToBrush(brushColor));
            series.XMemberPath = "X";
            series.YMemberPath = "Y";
            series.Thickness = thickness;
            return series;
        }

        /// <summary>
        /// Arguments run column first, then row. For example, the up arrow at (1, 4) sits in the
        /// middle column of the controls grid's fifth row. The image goes into whichever grid the
        /// caller adds it to.
        /// </summary>
        private Image CreateTapImage(string source, int column, int row, EventHandler tapped)
        {
            var image = new Image
            {
                Source = source,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(image, column);
            Grid.SetRow(image, row);
            AddTap(image, tapped);
            return image;
        }

        /// <summary>
        /// Attaches a single-tap recognizer so a plain Image behaves like a button.
        /// </summary>
        private static void AddTap(View view, EventHandler tapped)
        {
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.Tapped += tapped;
            view.GestureRecognizers.Add(tapGesture);
        }

        #endregion LAYOUT

        #region BUTTON TAP HANDLERS

        /// <summary>
        /// Toggle state lives in the icon's file name: FileImageSource.ToString() yields "File: "
        /// plus the file name. The existing source object is edited and then reassigned. When
        /// showing all, every series becomes visible, and the real-time overlay is shown only when
        /// the status icon is the red dot. When hiding, each curve stays visible only if its legend
        /// dot still has its original file name. A blue status icon shows only the real-time
        /// overlay, a red one shows only the adjustment overlay, and any other icon hides both.
        /// </summary>
        private void showHideImage_Tapped(object sender, System.EventArgs e)
        {
            if (showHideImage.Source.ToString() == "File: icon_showall.png")
            {
                FileImageSource source = (FileImageSource)showHideImage.Source;
                source.File = "icon_hideall.png";
                showHideImage.Source = source;
                if (connectionStatusImage.Source.ToString() == "File: icon_reddot.png")
                {
                    realTimeOverLay.IsVisible = true;
                }
                else
                {
                    realTimeOverLay.IsVisible = false;
                }
                wotSeries.IsVisible = true;
                highCruiseSeries.IsVisible = true;
                lowCruiseSeries.IsVisible = true;
                cruiseSeries.IsVisible = true;
                lowSeries.IsVisible = true;
                adjustmentOverLay.IsVisible = true;
            }
            else
            {
                FileImageSource source = (FileImageSource)showHideImage.Source;
                source.File = "icon_showall.png";
                showHideImage.Source = source;
                if (fuelRPMCompesationWOTImage.Source.ToString() == "File: icon_reddot.png")
                {
                    wotSeries.IsVisible = true;
                }
                else
                {
                    wotSeries.IsVisible = false;
                }
                if (fuelRPMCompesationHighCruiseImage.Source.ToString() == "File: icon_orangedot.png")
                {
                    highCruiseSeries.IsVisible = true;
                }
                else
                {
                    highCruiseSeries.IsVisible = false;
                }

                if (fuelRPMCompesationCruiseImage.Source.ToString() == "File: icon_bluedot.png")
                {
                    cruiseSeries.IsVisible = true;
                }
                else
                {
                    cruiseSeries.IsVisible = false;
                }

                if (fuelRPMCompesationLowCruiseImage.Source.ToString() == "File: icon_browndot.png")
                {
                    lowCruiseSeries.IsVisible = true;
                }
                else
                {
                    lowCruiseSeries.IsVisible = false;
                }

                if (fuelRPMCompesationLowImage.Source.ToString() == "File: icon_greendot.png")
                {
                    lowSeries.IsVisible = true;
                }
                else
                {
                    lowSeries.IsVisible = false;
                }

                if (connectionStatusImage.Source.ToString() == "File: icon_bluedot.png")
                {
                    realTimeOverLay.IsVisible = true;
                    adjustmentOverLay.IsVisible = false;
                }
                else
                {
                    if (connectionStatusImage.Source.ToString() == "File: icon_reddot.png")
                    {
                        realTimeOverLay.IsVisible = false;
                        adjustmentOverLay.IsVisible = true;
                    }
                    else
                    {
                        realTimeOverLay.IsVisible = false;
                        adjustmentOverLay.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each arrow sends a fixed command string to the view model, which interprets the tuning
        /// step.
        /// </summary>
        private void tuneUp_Tapped(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.CommandButtonTapped("tuneUp");
        }

        private void tuneDown_Tapped(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.CommandButtonTapped("tuneDown");
        }


        private void tuneLeft_Tapped(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.CommandButtonTapped("tuneLeft");
        }

        private void tuneRight_Tapped(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.CommandButtonTapped("tuneRight");
        }


        /// <summary>
        /// The index follows the ItemsSource order: 0 means "Easy Tune Off" and 4 means
        /// "Initialise". Picker reports −1 when nothing is selected.
        /// </summary>
        private void tuningModePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.SelectedIndexChanged(tuningModePicker.SelectedIndex);
        }


        //---RPM Compesation Buttons
        private void low_Tapped(object sender, System.EventArgs e)
        {
            // The log line reads Compensation_RPM after the view-model call, so it shows the value
            // left by this tap.
            AppService.FuelGraphVM.RpmCompesationImageTapped("low");
            AppHelpers.PrintMessage("RpmCompesation seting changed to " + AppService.FuelGraphVM.BBluetoothModel.LinkDataStream.Compensation_RPM.ToString());

        }

        private void lowCruise_Tapped(object sender, System.EventArgs e)
        {
            // Same flow as low_Tapped, with the "lowCruise" key.
            AppService.FuelGraphVM.RpmCompesationImageTapped("lowCruise");
            AppHelpers.PrintMessage("RpmCompesation seting changed to " + AppService.FuelGraphVM.BBluetoothModel.LinkDataStream.Compensation_RPM.ToString());

        }

        private void cruise_Tapped(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.RpmCompesationImageTapped("cruise");
            AppHelpers.PrintMessage("RpmCompesation seting changed to " + AppService.FuelGraphVM.BBluetoothModel.LinkDataStream.Compensation_RPM.ToString());

        }

        private void highCruise_Tapped(object sender, System.EventArgs e)
        {
            AppService.FuelGraphVM.RpmCompesationImageTapped("highCruise");
            AppHelpers.PrintMessage("RpmCompesation seting changed to " + AppService.FuelGraphVM.BBluetoothModel.LinkDataStream.Compensation_RPM.ToString());

        }
        private void wot_Tapped(object sender, System.EventArgs e)
        {
            // Same flow as low_Tapped, with the "wot" key for the red legend dot.
            AppService.FuelGraphVM.RpmCompesationImageTapped("wot");
            AppHelpers.PrintMessage("RpmCompesation seting changed to " + AppService.FuelGraphVM.BBluetoothModel.LinkDataStream.Compensation_RPM.ToString());

        }
        private void initialiseGraph_Tapped(object sender, System.EventArgs e)
        {
        }

        #endregion BUTTON TAP HANDLERS
    }
}
