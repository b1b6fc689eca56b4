/*
 * Touch and picker handlers for the cruise timing graph page. The two manifold pressure images
 * work as a radio pair: the one with a LimeGreen background picks which chart series is shown and
 * edited (0 for low, 1 for high). The initialise handler flattens that series to one Y value,
 * refreshes the info label and sends the map data. Other handlers forward the picker index and the
 * tune panel height to the BaseViewModel in BindingContext. Most handlers report exceptions to App
 * Center Crashes instead of rethrowing them.
 */
using System;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Infragistics.XamarinForms.Controls.Charts;

namespace MyApp.Views.Graphs
{
    public partial class CruiseTimingGraphPage : ContentPage
    {
        async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Series 0 is used unless the high image is LimeGreen, so series 1 is only chosen
                // when high is the current selection.
                int graphIndex = 0;
                if (manifoldPressureHighImage.BackgroundColor == Color.LimeGreen)
                {
                    graphIndex = 1;
                }

                var seriesItemsSource = (System.Collections.Generic.List<ChartDataPoint>)((SeriesViewer)chart).Series[graphIndex].ItemsSource;
                // The target X is the first point of series 2; if that list is empty, the
                // exception is caught and tracked below.
                double targetedManifoldPressure = ((System.Collections.Generic.List<ChartDataPoint>)((SeriesViewer)chart).Series[2].ItemsSource)[0].X;
                foreach (ChartDataPoint seriesItem in seriesItemsSource)
                {
                    // This is an exact double comparison, so if no point matches, the series is
                    // left unchanged but the label and send still run.
                    if (seriesItem.X == targetedManifoldPressure)
                    {
                        // Every point takes the matched Y. For example, Ys 5, 7 and 9 at X values
                        // 10, 20 and 30 with a target of 20 all become 7.
                        foreach (ChartDataPoint seriesItemcalculation in seriesItemsSource)
                        {
                            seriesItemcalculation.Y = seriesItem.Y;
                        }
                        break;
                    }
                }
                ((SeriesViewer)chart).Series[graphIndex].ItemsSource = seriesItemsSource;
                SetGraphInfoLabel();
                // The send is awaited inside the try, so its failures are tracked too.
                await SendAdjustMapData();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        void lowPressure_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Only a switch from high to low rebinds, so tapping low again does nothing.
                if (manifoldPressureLowImage.BackgroundColor == Color.Transparent)
                {
                    manifoldPressureHighImage.BackgroundColor = Color.Transparent;
                    manifoldPressureLowImage.BackgroundColor = Color.LimeGreen;
                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        void highPressure_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (manifoldPressureHighImage.BackgroundColor == Color.Transparent)
                {
                    manifoldPressureLowImage.BackgroundColor = Color.Transparent;
                    manifoldPressureHighImage.BackgroundColor = Color.LimeGreen;
                    BindGraph();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        void flashWrite_Tapped(object sender, EventArgs e)
        {
            this.FlashWriteCallback.Invoke();
        }
        void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ((BaseViewModel)this.BindingContext).GraphTuningModeIndex = this.tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel viewModel = (BaseViewModel)this.BindingContext;
                // The panel height toggles between 0 and 175, and any nonzero value collapses it
                // to 0.
                if (viewModel.GraphTuneOptionsSize == 0)
                {
                    viewModel.GraphTuneOptionsSize = 175;
                }
                else
                {
                    viewModel.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
