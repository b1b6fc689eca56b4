/*
 * Builds this page's controls in code: a chart grid that starts hidden, a rotate-device prompt,
 * and a loading overlay.
 */
using System;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Helpers;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
	public partial class AirTempGraphPage : ContentPage
	{
		/// <summary>
		/// The reset and tune-menu icons are shown and hidden together with the chart grid.
		/// </summary>
		private void InitializeComponent()
		{
			var brushConverter = new Infragistics.XamarinForms.BrushTypeConverter();

			void AddTapHandler(View view, EventHandler handler)
			{
				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += handler;
				view.GestureRecognizers.Add(tap);
			}

			title = new Label();
			connectionStatusImage = new Image();
			horizontalGridView = new Grid();
			infoLabel = new Label();
			fuelingImage = new Image();
			timingImage = new Image();
			chart = new XamDataChart();
			XAxis = new NumericXAxis();
			YAxis = new NumericYAxis();
			dataTimingSeries = new ScatterLineSeries();
			dataFuelSeries = new ScatterLineSeries();
			adjustmentOverLay = new ScatterLineSeries();
			realTimeOverLay = new ScatterLineSeries();
			showHideImage = new Image();
			tuningModePicker = new Picker();
			verticalGridView = new Grid();
			rotateDeviceImage = new Image();

			NavigationPage.SetHasNavigationBar(this, false);
			Shell.SetTabBarIsVisible(this, false);
			SetBinding(Shell.NavBarIsVisibleProperty, new Binding("ShowLoadingIndicator", converter: new InverseBoolConverter()));
			Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

			// Title bar
			var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };

			title.Text = "Air Temperature Graph - Fuel Compensation %";
			title.HorizontalOptions = LayoutOptions.StartAndExpand;
			title.VerticalOptions = LayoutOptions.Center;
			title.Margin = new Thickness(5);
			title.SetOnAppTheme<object>(Label.TextColorProperty,
				Application.Current.Resources["LightHeaderLabelColor"],
				Application.Current.Resources["DarkHeaderLabelColor"]);
			title.FontSize = 14;
			titleView.Children.Add(title);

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
			AddTapHandler(resetImage, initialiseGraph_Tapped);
			titleView.Children.Add(resetImage);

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
			AddTapHandler(tuneMenuImage, tuneMenu_Tapped);
			titleView.Children.Add(tuneMenuImage);

			connectionStatusImage.SetBinding(Image.SourceProperty, "IconIndicator");
			connectionStatusImage.HorizontalOptions = LayoutOptions.End;
			connectionStatusImage.VerticalOptions = LayoutOptions.Center;
			connectionStatusImage.IsAnimationPlaying = true;
			connectionStatusImage.Margin = new Thickness(5);
			connectionStatusImage.HeightRequest = 35;
			AddTapHandler(connectionStatusImage, flashWrite_Tapped);
			titleView.Children.Add(connectionStatusImage);

			Shell.SetTitleView(this, titleView);

			// Page content
			var pageLayout = new AbsoluteLayout();

			var mainLayout = new StackLayout { Margin = new Thickness(5) };
			AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

			// Horizontal (graph) view
			horizontalGridView.IsVisible = false;
			horizontalGridView.VerticalOptions = LayoutOptions.FillAndExpand;
			horizontalGridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			horizontalGridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
			horizontalGridView.ColumnDefinitions.Add(new ColumnDefinition());
			var tuneOptionsColumn = new ColumnDefinition();
			tuneOptionsColumn.SetBinding(ColumnDefinition.WidthProperty, "GraphTuneOptionsSize");
			horizontalGridView.ColumnDefinitions.Add(tuneOptionsColumn);

			var footerBox = new BoxView { CornerRadius = 5 };
			Grid.SetRow(footerBox, 1);
			horizontalGridView.Children.Add(footerBox);

			var infoGrid = new Grid { HorizontalOptions = LayoutOptions.Fill };
			Grid.SetRow(infoGrid, 1);
			infoGrid.RowDefinitions.Add(new RowDefinition());
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });

			infoLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			infoLabel.VerticalOptions = LayoutOptions.Center;
			infoLabel.FontSize = 10;
			infoGrid.Children.Add(infoLabel);

			Grid.SetColumn(fuelingImage, 2);
			fuelingImage.Source = "icon_chartfueling.png";
			fuelingImage.HorizontalOptions = LayoutOptions.End;
			fuelingImage.VerticalOptions = LayoutOptions.Center;
			AddTapHandler(fuelingImage, fuelingImage_Tapped);
			infoGrid.Children.Add(fuelingImage);

			Grid.SetColumn(timingImage, 3);
			timingImage.Source = "icon_charttimer.png";
			timingImage.HorizontalOptions = LayoutOptions.End;
			timingImage.VerticalOptions = LayoutOptions.Center;
			AddTapHandler(timingImage, timingImage_Tapped);
			infoGrid.Children.Add(timingImage);

			horizontalGridView.Children.Add(infoGrid);

			var chartBox = new BoxView { CornerRadius = 5 };
			horizontalGridView.Children.Add(chartBox);

			// Chart axes
			XAxis.MaximumValue = 140;
			XAxis.MinimumValue = -40;
			XAxis.Interval = 10;
			XAxis.SetValue(Axis.CrossingValueProperty, "0");
			XAxis.CrossingAxis = YAxis;
			XAxis.SetValue(Axis.StrokeProperty, brushConverter.ConvertFromInvariantString("Black"));
			XAxis.Title = "Temperature °C";
			XAxis.SetValue(Axis.TitleTextColorProperty, brushConverter.ConvertFromInvariantString("Blue"));
			chart.Axes.Add(XAxis);

			YAxis.MaximumValue = 100;
			YAxis.MinimumValue = -50;
			YAxis.Interval = 10;
			YAxis.Title = "Fuel Compensation %";
			YAxis.SetValue(Axis.TitleTextColorProperty, brushConverter.ConvertFromInvariantString("Blue"));
			chart.Axes.Add(YAxis);

			// Chart series
			dataTimingSeries.XAxis = XAxis;
			dataTimingSeries.YAxis = YAxis;
			dataTimingSeries.SetValue(MarkerSeries.MarkerBrushProperty, brushConverter.ConvertFromInvariantString("Red"));
			dataTimingSeries.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Red"));
			dataTimingSeries.SetValue(MarkerSeries.MarkerOutlineProperty, brushConverter.ConvertFromInvariantString("Red"));
			dataTimingSeries.MarkerType = MarkerType.Circle;
			dataTimingSeries.XMemberPath = "X";
			dataTimingSeries.YMemberPath = "Y";
			dataTimingSeries.Thickness = 1;
			chart.Series.Add(dataTimingSeries);

			dataFuelSeries.XAxis = XAxis;
			dataFuelSeries.YAxis = YAxis;
			dataFuelSeries.SetValue(MarkerSeries.MarkerBrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
			dataFuelSeries.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
			dataFuelSeries.SetValue(MarkerSeries.MarkerOutlineProperty, brushConverter.ConvertFromInvariantString("Blue"));
			dataFuelSeries.MarkerType = MarkerType.Circle;
			dataFuelSeries.XMemberPath = "X";
			dataFuelSeries.YMemberPath = "Y";
			dataFuelSeries.Thickness = 1;
			chart.Series.Add(dataFuelSeries);

			adjustmentOverLay.XAxis = XAxis;
			adjustmentOverLay.YAxis = YAxis;
			adjustmentOverLay.XMemberPath = "X";
			adjustmentOverLay.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("LimeGreen"));
			adjustmentOverLay.YMemberPath = "Y";
			adjustmentOverLay.Thickness = 4;
			chart.Series.Add(adjustmentOverLay);

			realTimeOverLay.XAxis = XAxis;
			realTimeOverLay.YAxis = YAxis;
			realTimeOverLay.XMemberPath = "X";
			realTimeOverLay.SetValue(Series.BrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
			realTimeOverLay.YMemberPath = "Y";
			realTimeOverLay.Thickness = 4;
			realTimeOverLay.SetBinding(Series.ItemsSourceProperty, "AirTempRealtimeOverlayList");
			chart.Series.Add(realTimeOverLay);

			horizontalGridView.Children.Add(chart);

			var tuneBox = new BoxView { CornerRadius = 5 };
			Grid.SetColumn(tuneBox, 1);
			Grid.SetRowSpan(tuneBox, 2);
			horizontalGridView.Children.Add(tuneBox);

			// Tuning controls
			var tuneGrid = new Grid { Margin = new Thickness(5, 5, 5, 5) };
			Grid.SetColumn(tuneGrid, 1);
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

			var overlayGrid = new Grid();
			Grid.SetColumnSpan(overlayGrid, 3);
			overlayGrid.RowDefinitions.Add(new RowDefinition());
			overlayGrid.ColumnDefinitions.Add(new ColumnDefinition());
			overlayGrid.ColumnDefinitions.Add(new ColumnDefinition());
			overlayGrid.ColumnDefinitions.Add(new ColumnDefinition());

			showHideImage.Source = "icon_showall.png";
			showHideImage.HorizontalOptions = LayoutOptions.Center;
			showHideImage.VerticalOptions = LayoutOptions.Center;
			AddTapHandler(showHideImage, showHideImage_Tapped);
			overlayGrid.Children.Add(showHideImage);

			tuneGrid.Children.Add(overlayGrid);

			Grid.SetRow(tuningModePicker, 2);
			Grid.SetColumnSpan(tuningModePicker, 3);
			tuningModePicker.Title = "Tuning Mode";
			tuningModePicker.SelectedIndexChanged += tuningModePicker_SelectedIndexChanged;
			tuningModePicker.ItemsSource = new string[] { "Easy Tune Off", "Tune All", "Tune All Left", "Tune All Right", "Initialise" };
			tuneGrid.Children.Add(tuningModePicker);

			var tuneUpImage = new Image { Source = "icon_arrowUp.png", StyleId = "tuneUpImage", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			Grid.SetColumn(tuneUpImage, 1);
			Grid.SetRow(tuneUpImage, 4);
			AddTapHandler(tuneUpImage, tuneUp_Tapped);
			tuneGrid.Children.Add(tuneUpImage);

			var tuneDownImage = new Image { Source = "icon_arrowdown.png", StyleId = "tuneDownImage", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			Grid.SetColumn(tuneDownImage, 1);
			Grid.SetRow(tuneDownImage, 5);
			AddTapHandler(tuneDownImage, tuneDown_Tapped);
			tuneGrid.Children.Add(tuneDownImage);

			var tuneLeftImage = new Image { Source = "icon_arrowleft.png", StyleId = "tuneLeftImage", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(tuneLeftImage, 5);
			AddTapHandler(tuneLeftImage, tuneLeft_Tapped);
			tuneGrid.Children.Add(tuneLeftImage);

			var tuneRightImage = new Image { Source = "icon_arrowright.png", StyleId = "tuneRightImage", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			Grid.SetColumn(tuneRightImage, 2);
			Grid.SetRow(tuneRightImage, 5);
			AddTapHandler(tuneRightImage, tuneRight_Tapped);
			tuneGrid.Children.Add(tuneRightImage);

			horizontalGridView.Children.Add(tuneGrid);
			mainLayout.Children.Add(horizontalGridView);

			// Vertical (rotate device) view
			verticalGridView.IsVisible = true;
			verticalGridView.VerticalOptions = LayoutOptions.FillAndExpand;

			var rotateLabel = new Label
			{
				Text = "Please switch to horizontal view to have access to the graph!",
				TextColor = (Color)Application.Current.Resources["Primary"],
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 25, 0, 0)
			};
			verticalGridView.Children.Add(rotateLabel);

			rotateDeviceImage.Source = "gif_rotatedevice.gif";
			rotateDeviceImage.HorizontalOptions = LayoutOptions.Center;
			rotateDeviceImage.VerticalOptions = LayoutOptions.Center;
			rotateDeviceImage.IsAnimationPlaying = false;
			rotateDeviceImage.HeightRequest = 250;
			verticalGridView.Children.Add(rotateDeviceImage);

			mainLayout.Children.Add(verticalGridView);
			pageLayout.Children.Add(mainLayout);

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

			var loadingIndicator = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Color = (Color)Application.Current.Resources["Primary"]
			};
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

			loadingLayout.Children.Add(loadingGrid);
			pageLayout.Children.Add(loadingLayout);

			Content = pageLayout;
		}
	}
}
