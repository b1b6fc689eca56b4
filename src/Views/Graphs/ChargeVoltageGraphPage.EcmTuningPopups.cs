/*
 * Builds a charge-voltage page entirely in code. Its chart plots "Fuel Compensation %" against
 * "Battery Volts" with four scatter-line series, beside a tuning panel and an info bar, with a
 * rotate-device hint shown in portrait. A grey loading overlay is bound to ShowLoadingIndicator
 * and covers everything. Tap handlers open modal popups by wrapping a layout in a dimmed
 * ContentView and adding it to popupLayoutStack, and most of them first check that no popup of the
 * same layout type is already open. The reconfiguration flow sends single-character commands
 * through challengerWebService, polls until receiving finishes, and applies received or
 * file-loaded values through the quickEdit, ECMTarComp and startAdv setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MyApp.Resx;
using MyApp.Helpers;
using Infragistics.XamarinForms.Controls.Charts;
using Xamarin.CommunityToolkit.Extensions;
using MyApp.Views.PopUpWindows;

namespace MyApp.Views.Graphs
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargeVoltageGraphPage : ContentPage
    {
        public ChargeVoltageGraphPage()
        {
            // Every chart series, axis, image and picker that the handlers below touch is assigned
            // only inside this call, so no handler can run before it.
            InitializeComponent();
            
        }

        /// <summary>
        /// The landscape view starts hidden. It has a star-height chart row over a 25-unit info
        /// row, and the width of column 1 is bound to GraphTuneOptionsSize, so the tuning panel
        /// (added at 1,2,0,2) fills column 1 across both rows. Grid children added later draw over
        /// earlier ones, so each BoxView background is added before its content. The Y axis runs
        /// from -50 to 50 at a step of 10, giving 11 lines. The X axis runs from 6.5 to 16.5 at a
        /// step of 0.5, giving 21 ticks, and crosses at Y = 0. Only realTimeOverLay gets an
        /// ItemsSource here. The loading stack is added last with full proportional bounds, so it
        /// covers the page while visible.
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
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(25) }
                }
            };
            var tuneOptionsColumn = new ColumnDefinition();
            tuneOptionsColumn.SetBinding(ColumnDefinition.WidthProperty, "GraphTuneOptionsSize");
            horizontalGridView.ColumnDefinitions.Add(new ColumnDefinition());
            horizontalGridView.ColumnDefinitions.Add(tuneOptionsColumn);

            // Shell title bar
            title = new Label
            {
                Text = "Charge Voltage Graph",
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
            addTapGesture(resetImage, initialiseGraph_Tapped);

            var tuneMenuImage = new Image
            {
                Source = "icon_tunemenu.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            tuneMenuImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: horizontalGridView));
            addTapGesture(tuneMenuImage, tuneMenu_Tapped);

            connectionStatusImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = true,
                Margin = new Thickness(5),
                HeightRequest = 35
            };
            connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
            addTapGesture(connectionStatusImage, flashWrite_Tapped);

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { title, resetImage, tuneMenuImage, connectionStatusImage }
            };
            Shell.SetTitleView(this, titleView);

            // Info bar below the chart
            horizontalGridView.Children.Add(new BoxView { CornerRadius = 5 }, 0, 1);

            var infoGrid = new Grid
            {
                RowDefinitions = { new RowDefinition() },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = new GridLength(35) }
                }
            };

            infoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 10
            };
            infoGrid.Children.Add(infoLabel, 0, 0);

            fuelingImage = new Image
            {
                Source = "icon_chartfueling.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            addTapGesture(fuelingImage, fuelingImage_Tapped);
            infoGrid.Children.Add(fuelingImage, 2, 0);

            timingImage = new Image
            {
                Source = "icon_charttimer.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            addTapGesture(timingImage, timingImage_Tapped);
            infoGrid.Children.Add(timingImage, 3, 0);

            horizontalGridView.Children.Add(infoGrid, 0, 1);

            // Chart
            horizontalGridView.Children.Add(new BoxView { CornerRadius = 5 }, 0, 0);

            var brushConverter = new Infragistics.XamarinForms.BrushTypeConverter();

            YAxis = new NumericYAxis
            {
                MaximumValue = 50,
                MinimumValue = -50,
                Interval = 10,
                Title = "Fuel Compensation %"
            };

            XAxis = new NumericXAxis
            {
                MaximumValue = 16.5,
                MinimumValue = 6.5,
                Interval = 0.5,
                CrossingAxis = YAxis,
                Title = "Battery Volts"
            };
            XAxis.SetValue(Axis.CrossingValueProperty, "0");
            XAxis.SetValue(Axis.StrokeProperty, brushConverter.ConvertFromInvariantString("Black"));

            dataTimingSeries = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                MarkerType = MarkerType.Circle,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 1
            };
            dataTimingSeries.SetValue(MarkerSeries.MarkerBrushProperty, brushConverter.ConvertFromInvariantString("Red"));
            dataTimingSeries.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Red"));
            dataTimingSeries.SetValue(MarkerSeries.MarkerOutlineProperty, brushConverter.ConvertFromInvariantString("Red"));

            dataFuelSeries = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                MarkerType = MarkerType.Circle,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 1
            };
            dataFuelSeries.SetValue(MarkerSeries.MarkerBrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
            dataFuelSeries.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
            dataFuelSeries.SetValue(MarkerSeries.MarkerOutlineProperty, brushConverter.ConvertFromInvariantString("Blue"));

            adjustmentOverLay = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 4
            };
            adjustmentOverLay.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("LimeGreen"));

            realTimeOverLay = new ScatterLineSeries
            {
                XAxis = XAxis,
                YAxis = YAxis,
                XMemberPath = "X",
                YMemberPath = "Y",
                Thickness = 4
            };
            realTimeOverLay.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Orange"));
            realTimeOverLay.SetBinding(Series.ItemsSourceProperty, "BatteryRealtimeOverlayList");

            chart = new XamDataChart();
            chart.Axes.Add(XAxis);
            chart.Axes.Add(YAxis);
            chart.Series.Add(dataTimingSeries);
            chart.Series.Add(dataFuelSeries);
            chart.Series.Add(adjustmentOverLay);
            chart.Series.Add(realTimeOverLay);
            horizontalGridView.Children.Add(chart, 0, 0);

            // Tuning controls
            horizontalGridView.Children.Add(new BoxView { CornerRadius = 5 }, 1, 2, 0, 2);

            var tuneGrid = new Grid
            {
                Margin = new Thickness(5, 5, 5, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var showHideGrid = new Grid
            {
                RowDefinitions = { new RowDefinition() },
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition(), new ColumnDefinition() }
            };

            showHideImage = new Image
            {
                Source = "icon_showall.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            addTapGesture(showHideImage, showHideImage_Tapped);
            showHideGrid.Children.Add(showHideImage, 0, 0);
            tuneGrid.Children.Add(showHideGrid, 0, 3, 0, 1);

            tuningModePicker = new Picker
            {
                Title = "Tuning Mode",
                ItemsSource = new string[] { "Easy Tune Off", "Tune All", "Tune All Left", "Tune All Right", "Initialise" }
            };
            tuningModePicker.SelectedIndexChanged += tuningModePicker_SelectedIndexChanged;
            tuneGrid.Children.Add(tuningModePicker, 0, 3, 2, 3);

            var tuneUpImage = new Image { Source = "icon_arrowUp.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            addTapGesture(tuneUpImage, tuneUp_Tapped);
            tuneGrid.Children.Add(tuneUpImage, 1, 4);

            var tuneDownImage = new Image { Source = "icon_arrowdown.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            addTapGesture(tuneDownImage, tuneDown_Tapped);
            tuneGrid.Children.Add(tuneDownImage, 1, 5);

            var tuneLeftImage = new Image { Source = "icon_arrowleft.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            addTapGesture(tuneLeftImage, tuneLeft_Tapped);
            tuneGrid.Children.Add(tuneLeftImage, 0, 5);

            var tuneRightImage = new Image { Source = "icon_arrowright.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            addTapGesture(tuneRightImage, tuneRight_Tapped);
            tuneGrid.Children.Add(tuneRightImage, 2, 5);

            horizontalGridView.Children.Add(tuneGrid, 1, 2, 0, 2);

            // Portrait hint
            var rotateLabel = new Label
            {
                Text = "Please switch to horizontal view to have access to the graph!",
                TextColor = (Color)Application.Current.Resources["Primary"],
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 25, 0, 0)
            };

            rotateDeviceImage = new Image
            {
                Source = "gif_rotatedevice.gif",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsAnimationPlaying = false,
                HeightRequest = 250
            };

            verticalGridView = new Grid
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { rotateLabel, rotateDeviceImage }
            };

            var contentStack = new StackLayout
            {
                Margin = new Thickness(5),
                Children = { horizontalGridView, verticalGridView }
            };
            AbsoluteLayout.SetLayoutBounds(contentStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentStack, AbsoluteLayoutFlags.All);

            // Loading overlay
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = (Color)Application.Current.Resources["Primary"]
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoadingIndicator");

            var loadingLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            loadingLabel.SetBinding(Label.TextProperty, "LoadingIndicatorMessage");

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
            loadingGrid.Children.Add(loadingLabel, 0, 1);

            var loadingStack = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.9,
                Children = { loadingGrid }
            };
            loadingStack.SetBinding(VisualElement.IsVisibleProperty, "ShowLoadingIndicator");
            AbsoluteLayout.SetLayoutBounds(loadingStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingStack, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children = { contentStack, loadingStack }
            };
        }

        /// <summary>
        /// Attaches a single-tap recognizer that forwards to the given handler; the top-bar icons,
        /// info-bar icons and tuning arrows are all wired through this helper.
        /// </summary>
        private static void addTapGesture(View view, EventHandler tapped)
        {
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.Tapped += tapped;
            view.GestureRecognizers.Add(tapGesture);
        }

        private void flip(){
 

        }
        
        private void initialiseGraph_Tapped(object sender, EventArgs e){
            // The returned task is discarded, so any exception inside processInitialiseGraphAsync
            // stays on that task instead of reaching this handler.
            _ = processInitialiseGraphAsync();
        }

        /// <summary>
        /// Follows the same pattern as the other popup openers: show the loading message, bail out
        /// if this popup type is already open, wrap the layout, wire its events, add it, then hide
        /// the indicator. It contains no await, so it completes before the tap handler returns.
        /// </summary>
        private async Task processInitialiseGraphAsync() {
            ShowLoadingIndicator = true;
            LoadingIndicatorMessage = "Initialising Graph Data";
            
            // The duplicate guard matches on the wrapped layout's type, so a second tap while the
            // popup is open only flashes the indicator.
            if (popupLayoutStack.Children.Any(child => child is ContentView overlay && overlay.Content is initialiseGraphPopUpLayout)) { ShowLoadingIndicator = false; return; }

            var popupLayout = new initialiseGraphPopUpLayout();
            
            // The semi-transparent black wrapper fills the stack and dims whatever sits behind the
            // popup.
            var popup = new ContentView
            {
                Content = popupLayout,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,       
            };

            popupLayout.CancelTapped += (s, args) => popupLayoutStack.Children.Remove(popup);
            
            // SendCommand leaves the popup open until sensors.graphInit reports success, so the
            // user can retry after an error.
            popupLayout.SendCommand += async (s, args) => {
                ShowLoadingIndicator = true;
                LoadingIndicatorMessage = "Initialising Graph Lookup";
                
                // Each of the six event-arg fields is converted with Convert.ToInt32, and false is
                // passed as the seventh argument. A value that cannot be converted throws inside
                // this async lambda.
                if (sensors.graphInit(Convert.ToInt32((args as initialiseGraphPopUpLayout.SendCommandEventArgs).numElements),
                                    Convert.ToInt32((args as initialiseGraphPopUpLayout.SendCommandEventArgs).xAxisStep),
                                    Convert.ToInt32((args as initialiseGraphPopUpLayout.SendCommandEventArgs).yAxisStep),
                                    Convert.ToInt32((args as initialiseGraphPopUpLayout.SendCommandEventArgs).xAxisSelected),
                                    Convert.ToInt32((args as initialiseGraphPopUpLayout.SendCommandEventArgs).yAxisSelected),
                                    Convert.ToInt32((args as initialiseGraphPopUpLayout.SendCommandEventArgs).yAxisRenderSelected),false)){
                    popupLayoutStack.Children.Remove(popup);
                    
                    // On success the setup popup is replaced by the receive popup, which then
                    // stays open until the user cancels it.
                    _ = recieveInitialiseGraphAsync();
                } else {
                    // On failure the popup remains in popupLayoutStack and is told to show its
                    // error state.
                    popupLayout.graphInitError();
                }
                
                ShowLoadingIndicator = false;
            }; 
                                            
            popupLayoutStack.Children.Add(popup);
            
            ShowLoadingIndicator = false;
        }
        
        /// <summary>
        /// Opens the receive popup that follows a successful graphInit, guarded against duplicates
        /// in the same way.
        /// </summary>
        private async Task recieveInitialiseGraphAsync() {
            ShowLoadingIndicator = true;
            LoadingIndicatorMessage = "Initialising Graph";
            
            if (popupLayoutStack.Children.Any(child => child is ContentView overlay && overlay.Content is recieveInitialiseGraphPopUpLayout)) { ShowLoadingIndicator = false; return; }

            var popupLayout = new recieveInitialiseGraphPopUpLayout();
            
            var popup = new ContentView
            {
                Content = popupLayout,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,       
            };

            // Cancel removes the popup first and only then awaits sensorRecieveUpKeyProceed on the
            // already detached layout.
            popupLayout.CancelTapped += async (s, args) => {
                popupLayoutStack.Children.Remove(popup);
                await popupLayout.sensorRecieveUpKeyProceed();
            };
          
            popupLayoutStack.Children.Add(popup);
            
            ShowLoadingIndicator = false;
        }
     
       private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            _ = processTuneMenuAsync();
        }


        /// <summary>
        /// Opens the tune menu popup, guarded against duplicates.
        /// </summary>
        private async Task processTuneMenuAsync()
        {
            ShowLoadingIndicator = true;
            LoadingIndicatorMessage = "Retrieving Tune Information";

            if (popupLayoutStack.Children.Any(child => child is ContentView overlay && overlay.Content is ECMTuningTuneMenuPopUpLayout)) { ShowLoadingIndicator = false; return; }
            
            var popupLayout = new ECMTuningTuneMenuPopUpLayout();
            
            var popup = new ContentView
            {
                Content = popupLayout,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,       
            };

            // Fetch, Upload, Tune and Cancel all do the same two things: call
            // enableECMTuningTuneSeedTableNavigationFrames, then close the popup. The four buttons
            // differ only in which event fires.
            popupLayout.FetchCommand += (s, args) => {
                challengerWebService.enableECMTuningTuneSeedTableNavigationFrames();
                popupLayoutStack.Children.Remove(popup);
            };
            popupLayout.UploadCommand += (s, args) => {
                challengerWebService.enableECMTuningTuneSeedTableNavigationFrames();
                popupLayoutStack.Children.Remove(popup);
            };
            popupLayout.TuneCommand += (s, args) => {
                challengerWebService.enableECMTuningTuneSeedTableNavigationFrames();
                popupLayoutStack.Children.Remove(popup);
            };
            popupLayout.CancelTapped += (s, args) => {
                challengerWebService.enableECMTuningTuneSeedTableNavigationFrames();
                popupLayoutStack.Children.Remove(popup);
            };
            
            popupLayoutStack.Children.Add(popup);
            
            ShowLoadingIndicator = false;
        }
   
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            _ = processUploadReconfigAsync();
        }

       /// <summary>
       /// Opens the reconfiguration menu with three exits. Fetch reads the configuration over the
       /// connection, Flash uploads it to the ECM, and File loads it from a JSON file. The Flash
       /// path can come back here, which the duplicate guard handles.
       /// </summary>
       private async Task processUploadReconfigAsync()
        {
            ShowLoadingIndicator = true;
            LoadingIndicatorMessage = "Uploading ESP/ECM Re-Configuration Data";

            if (popupLayoutStack.Children.Any(child => child is ContentView overlay && overlay.Content is ECMTuningReconfigPopUpLayout)) { ShowLoadingIndicator = false; return; }

            var popupLayout = new ECMTuningReconfigPopUpLayout();
            
            var popup = new ContentView
            {
                Content = popupLayout,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,       
            };

            // The menu popup is removed before the exchange starts and is re-added only on some
            // paths. If 'G' or the first 'n' fails, it stays closed.
            popupLayout.FetchCommand += async (s, args) => {
                ShowLoadingIndicator = true;
                LoadingIndicatorMessage = "Fetching ESP/ECM Configuration Data";
                
                popupLayoutStack.Children.Remove(popup);
            
                // Awaiting Task.Delay(1) hands control back to the UI loop before the next send
                // begins, so the popup removal takes effect first.
                await Task.Delay(1);

                // The exchange is a fixed sequence: 'G' then 'n', then the receive popup opens,
                // then 'R' then 'n', then the code waits for receiving to end. Each send must
                // return true for the next one to run.
                if (await challengerWebService.sendMessage('G')){
                    if (await challengerWebService.sendMessage('n')){
                        var popupRecieveReconfigLayout = new recieveReconfigPopUpLayout();
                        var popupRecieveReconfig = new ContentView
                        {
                            Content = popupRecieveReconfigLayout,
                            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                        };
                        
                        // Starts as an empty instance and is replaced by the arguments of the next
                        // OnDataReceived event, which also closes the receive popup.
                        var recieveReconfigData = new myWebServiceRecieveEventArgs();
                        var handlerRecieveReconfigData = new EventHandler<myWebServiceRecieveEventArgs>((s, args) => {
                            recieveReconfigData = (myWebServiceRecieveEventArgs)args;
                            popupLayoutStack.Children.Remove(popupRecieveReconfig);
                        });

                        // Cancel asks the web service to abort receiving, which lets the busy-wait
                        // loop below end.
                        popupRecieveReconfigLayout.CancelTapped += (s, args) => {
                            challengerWebService.abortReceiveProcessing();
                            popupLayoutStack.Children.Remove(popupRecieveReconfig);
                        };
                        
                        // The handler is subscribed before 'R' is sent, so data raised during that
                        // exchange is captured.
                        challengerWebService.OnDataReceived += handlerRecieveReconfigData;           
                        popupLayoutStack.Children.Add(popupRecieveReconfig);
                
                        await Task.Delay(1);
                
                        if (await challengerWebService.sendMessage('R')){
                            if (await challengerWebService.sendMessage('n')){
                                // Polls every millisecond until checkIfReceivingDataBusy returns
                                // false. There is no timeout, so the loop ends only when the
                                // service clears its busy state.
                                while ( challengerWebService.checkIfReceivingDataBusy() ) {
                                    await Task.Delay(1);
                                } 
                            
                                // When getReceiveStatus is true, the menu popup returns and the
                                // ECM upload starts. That upload re-calls
                                // processUploadReconfigAsync on success, which then finds this
                                // menu already open and returns without adding a second one.
                                if (challengerWebService.getReceiveStatus()) {
                                    popupLayoutStack.Children.Remove(popupRecieveReconfig);
                                    popupLayoutStack.Children.Add(popup);
                                    
                                    await processUploadReconfigToECMAsync();                                        
                                } else {
                                    // The item count uses integer division of the header fields
                                    // DataSeqLength by DataSeqItemLength. For example, 32 / 2
                                    // gives 16 items, read with i from 0 to 15. If the list holds
                                    // fewer items, ElementAt throws.
                                    for (int i = 0; i < (Convert.ToInt32(recieveReconfigData.FixedHeaderData.Element("DataSeqLength").Value) 
                                                        / Convert.ToInt32(recieveReconfigData.FixedHeaderData.Element("DataSeqItemLength").Value)); i++) {
                                        var item = recieveReconfigData.ReceiveProcessingList.ElementAt(i);
                                        // Item Ids 0–3 go to the quickEdit setters, 4–5 to
                                        // ECMTarComp and 6–15 to startAdv, in the same order the
                                        // file loader reads VehOption, ESCOption and TGAdvOption.
                                        // Other Ids are ignored.
                                        switch(Convert.ToInt32(item.Id)) {
                                            case 0:
                                                quickEdit.setNormalSpeedEOpt0(Convert.ToInt32(item.Text));
                                                break;
                                            case 1:
                                                quickEdit.setNormalSpeedEOpt1(Convert.ToInt32(item.Text));
                                                break;
                                            case 2:
                                                quickEdit.setNormalSpeedEOpt2(Convert.ToInt32(item.Text));
                                                break;
                                            case 3:
                                                quickEdit.setNormalSpeedEOpt3(Convert.ToInt32(item.Text));
                                                break;
                                            case 4:
                                                ECMTarComp.setEngineStopMode(Convert.ToInt32(item.Text));
                                                break;
                                            case 5:
                                                ECMTarComp.setAdvanceStopMode(Convert.ToInt32(item.Text));
                                                break;
                                            case 6:
                                                startAdv.setCleanBurnNoAdvance(Convert.ToInt32(item.Text));
                                                break;
                                            case 7:
                                                startAdv.setCleanBurnTargetBoost(Convert.ToInt32(item.Text));
                                                break;
                                            case 8:
                                                startAdv.setCleanBurnTargetSpeed(Convert.ToInt32(item.Text));
                                                break;
                                            case 9:
                                                startAdv.setLowTempNoAdvance(Convert.ToInt32(item.Text));
                                                break;
                                            case 10:
                                                startAdv.setLowTempTargetBoost(Convert.ToInt32(item.Text));
                                                break;
                                            case 11:
                                                startAdv.setLowTempTargetSpeed(Convert.ToInt32(item.Text));
                                                break;
                                            case 12:
                                                startAdv.setTargetTempNoAdvance(Convert.ToInt32(item.Text));
                                                break;
                                            case 13:
                                                startAdv.setTargetTempTargetBoost(Convert.ToInt32(item.Text));
                                                break;
                                            case 14:
                                                startAdv.setTargetTempTargetSpeed(Convert.ToInt32(item.Text));
                                                break;
                                            case 15:
                                                startAdv.setTargetTempThreshold(Convert.ToInt32(item.Text));
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    
                                    // Refreshes the horizontal menu so it shows the values just
                                    // applied.
                                    updateHorizontalMenuView();
                                } 
                            } else {
                                // When 'R' or the second 'n' fails, the receive popup is swapped
                                // back for the menu before the connection-lost handling runs.
                                popupLayoutStack.Children.Remove(popupRecieveReconfig);
                                popupLayoutStack.Children.Add(popup);
                                await ConnectionLostAsync();
                            }       
                        } else {
                            popupLayoutStack.Children.Remove(popupRecieveReconfig);
                            popupLayoutStack.Children.Add(popup);
                            await ConnectionLostAsync();
                        }
                    } else {
                        await Task.Delay(1);
                        await ConnectionLostAsync();
                    }
                } else {
                    await Task.Delay(1);
                    await ConnectionLostAsync();
                }
                ShowLoadingIndicator = false;
            };
            
            // Flash closes the menu and starts the ECM upload directly, with no fetch beforehand.
            popupLayout.FlashCommand += async (s, args) => {
                popupLayoutStack.Children.Remove(popup);
            
                await Task.Delay(1);

                await processUploadReconfigToECMAsync();
            };
            
            // File closes the menu and opens the file-source popup, which offers its own Flash and
            // File choices.
            popupLayout.FileCommand += async (s, args) => {
                popupLayoutStack.Children.Remove(popup);

                await Task.Delay(1);

                await processUploadReconfigFromFileAsync();
            };
            
            popupLayout.CancelTapped += (s, args) => popupLayoutStack.Children.Remove(popup);
            
            popupLayoutStack.Children.Add(popup);
            
            ShowLoadingIndicator = false;
        }

        /// <summary>
        /// Has no duplicate guard. Each call adds a fresh upload popup, sends 'R', runs 's'
        /// synchronously, and waits for receiving to finish.
        /// </summary>
        private async Task processUploadReconfigToECMAsync()
        {
            ShowLoadingIndicator = true;
            LoadingIndicatorMessage = "Uploading ESP/ECM Re-Configuration Data to ECM";

            var popupLayout = new sendReconfigToECMPopUpLayout();
            
            var popup = new ContentView
            {
                Content = popupLayout,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,       
            };
            
            // Cancel only sets recieveDataIsOverridden on the service and closes the popup. Any
            // wait already running in the loop below keeps polling until the service reports it is
            // no longer busy.
            popupLayout.CancelTapped += async (s, args) => {
                challengerWebService.recieveDataIsOverridden = true;
                await Task.Delay(1);
                popupLayoutStack.Children.Remove(popup);
            };

            popupLayoutStack.Children.Add(popup);
            
            if (await challengerWebService.sendMessage('R')) {
                if (challengerWebService.executeMessage('s')){
                    while ( challengerWebService.checkIfReceivingDataBusy() ) {
                        // Polls every 3000 ms, so the code can notice completion up to three
                        // seconds after it happens.
                        await Task.Delay(3000);
                    }
                    
                    if (challengerWebService.getReceiveStatus()) {
                        popupLayoutStack.Children.Remove(popup);
                        // A successful upload reopens the reconfiguration menu. This menu → Flash
                        // → menu cycle repeats for as long as uploads succeed.
                        await processUploadReconfigAsync();   
                    } else {
                        popupLayoutStack.Children.Remove(popup);
                        // The string comparison is exact. Only the literal value "0x80" leads to
                        // getUARTAddr, and any other value, including "0X80", goes to
                        // connection-lost handling.
                        if ( sensorHeaderListData.Element("UART_Addr").Value != "0x80" ) {
                            await ConnectionLostAsync();
                        } else {
                            await getUARTAddr();
                        }
                    }
                } else {
                    popupLayoutStack.Children.Remove(popup);
                    await ConnectionLostAsync();
                }
            } else {
                popupLayoutStack.Children.Remove(popup);
                await ConnectionLostAsync();
            }

            ShowLoadingIndicator = false;
        } 

       /// <summary>
       /// Opens the file-source popup. Flash here behaves like the menu's Flash, and File applies
       /// values from a JSON file chosen by the user.
       /// </summary>
       private async Task processUploadReconfigFromFileAsync()
        {
            ShowLoadingIndicator = true;
            LoadingIndicatorMessage = "Uploading ESP/ECM Re-Configuration from File";

            var popupLayout = new uploadReconfigFileMenuPopUpLayout();
            
            var popup = new ContentView
            {
                Content = popupLayout,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,       
            };

            popupLayout.FlashCommand += async (s, args) => {
                ShowLoadingIndicator = true;
            
                popupLayoutStack.Children.Remove(popup);
            
                await Task.Delay(1);

                await processUploadReconfigToECMAsync();
            };
            
            popupLayout.FileCommand += async (s, args) => {
                ShowLoadingIndicator = true;
                LoadingIndicatorMessage = "Processing ESP/ECM Re-Configuration File";
                
                popupLayoutStack.Children.Remove(popup);
            
                // PickAsync returns null when the user dismisses the picker. In that case the
                // handler only hides the indicator, and the popup it removed is not re-added.
                var result = await FilePicker.PickAsync(PickOptions.Default);
                if (result == null) {
                    ShowLoadingIndicator = false;
                    return;
                }

                try {
                var str = await File.ReadAllTextAsync(result.FullPath);

                var resultOpt = JObject.Parse(str);

                // All four keys must be present, although ASCOption is never read afterwards. A
                // missing key routes to errorReconfigFromFile without calling any setter.
                if (resultOpt != null
                    && resultOpt["VehOption"] != null
                    && resultOpt["ASCOption"] != null
                    && resultOpt["ESCOption"] != null
                    && resultOpt["TGAdvOption"] != null) {
                    
                    // VehOption must hold at least 4 numbers, ESCOption 2 and TGAdvOption 10. The
                    // setters run one at a time, so a short array or a bad value throws partway
                    // and leaves the earlier setters already applied.
                    quickEdit.setNormalSpeedEOpt0( Convert.ToInt32( ((JArray)resultOpt["VehOption"])[0] ) );
                    quickEdit.setNormalSpeedEOpt1( Convert.ToInt32( ((JArray)resultOpt["VehOption"])[1] ) );
                    quickEdit.setNormalSpeedEOpt2( Convert.ToInt32( ((JArray)resultOpt["VehOption"])[2] ) );
                    quickEdit.setNormalSpeedEOpt3( Convert.ToInt32( ((JArray)resultOpt["VehOption"])[3] ) );

                    ECMTarComp.setEngineStopMode( Convert.ToInt32( ((JArray)resultOpt["ESCOption"])[0] ) );
                    ECMTarComp.setAdvanceStopMode( Convert.ToInt32( ((JArray)resultOpt["ESCOption"])[1] ) );

                    startAdv.setCleanBurnNoAdvance( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[0] ) );
                    startAdv.setCleanBurnTargetBoost( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[1] ) );
                    startAdv.setCleanBurnTargetSpeed( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[2] ) );

                    startAdv.setLowTempNoAdvance( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[3] ) );
                    startAdv.setLowTempTargetBoost( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[4] ) );
                    startAdv.setLowTempTargetSpeed( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[5] ) );

                    startAdv.setTargetTempNoAdvance( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[6] ) );
                    startAdv.setTargetTempTargetBoost( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[7] ) );
                    startAdv.setTargetTempTargetSpeed( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[8] ) );

                    startAdv.setTargetTempThreshold( Convert.ToInt32( ((JArray)resultOpt["TGAdvOption"])[9] ) );
                } else {
                    popupLayout.errorReconfigFromFile();
                }
                } catch (Exception) {
                    // Any failure while reading, parsing, casting, indexing or converting ends
                    // here, and the layout shows its file error.
                    popupLayout.errorReconfigFromFile();
                }

                ShowLoadingIndicator = false;
            };

            popupLayout.CancelTapped += (s, args) => popupLayoutStack.Children.Remove(popup);
            
            popupLayoutStack.Children.Add(popup);
            
            ShowLoadingIndicator = false;
        }
       
        private void fuelingImage_Tapped(object sender, EventArgs e)
        {
            // Setting SelectedIndex to 1 ("Tune All") raises SelectedIndexChanged when the value
            // changes, which then calls enableTuneAll.
            tuningModePicker.SelectedIndex = 1;
        }

        private void timingImage_Tapped(object sender, EventArgs e)
        {
            // Index 2 is "Tune All Left", so this tap leads to enableTuneAllLeft through the
            // picker handler.
            tuningModePicker.SelectedIndex = 2;
        }
        
        private void showHideImage_Tapped(object sender, EventArgs e)
        {
            // Both series start at thickness 1, so the first tap sets them to 0 and shows
            // icon_showall. The next tap sets 2 and shows icon_hideall, and later taps alternate
            // between 0 and 2.
            if (dataFuelSeries.Thickness != 0 && dataTimingSeries.Thickness !=0){
                dataFuelSeries.Thickness = 0;
                dataTimingSeries.Thickness = 0;
                showHideImage.Source = "icon_showall.png";
            } else {
                dataFuelSeries.Thickness = 2;
                dataTimingSeries.Thickness = 2;
                showHideImage.Source = "icon_hideall.png";
            }
        }

        private void initialise()
        {
        }

        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indexes follow the picker's item order. A value of -1 (no selection) or anything
            // outside 0–4 falls to the default case and does nothing.
            int _type = tuningModePicker.SelectedIndex;

            switch (_type)
            {
                case 0:
                    disableTune();
                    break;
                case 1:
                    enableTuneAll();
                    break;
                case 2:
                    enableTuneAllLeft();
                    break;
                case 3:
                    enableTuneAllRight();
                    break;
                case 4:
                    enableInitialise();
                    break;
                default:
                    break;
            }
        }

        private void tuneUp_Tapped(object sender, EventArgs e)
        {
            int selectedIndex = tuningModePicker.SelectedIndex;

            // Only modes 2 and 3 pick a side. Every other index, including -1, 0, 1 and 4, nudges
            // all points through tuneAll, with true meaning up here and false meaning down below.
            switch (selectedIndex)
            {
                case 2:
                    tuneAllLeft(true);
                    break;
                case 3:
                    tuneAllRight(true);
                    break;
                default:
                    tuneAll(true);
                    break;
            }

            // The flag is set after the tune call, whichever branch ran.
            tuningModeTapped = true;
            
        }

        private void tuneDown_Tapped(object sender, EventArgs e)
        {
            int selectedIndex = tuningModePicker.SelectedIndex;

            switch (selectedIndex)
            {
                case 2:
                    tuneAllLeft(false);
                    break;
                case 3:
                    tuneAllRight(false);
                    break;
                default:
                    tuneAll(false);
                    break;
            }

            tuningModeTapped = true;
            
        }


        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            // The direction argument is true only when this handler runs off the main thread.
            tuneAllLeft(!MainThread.IsMainThread);
            tuningModeTapped = true;
        }

        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            tuneAllRight(!MainThread.IsMainThread);
            tuningModeTapped = true;
        }
    }
}
