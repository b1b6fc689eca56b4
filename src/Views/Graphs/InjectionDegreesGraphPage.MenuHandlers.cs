/*
 * Handles the taps and picker changes on the injection degrees graph page. Which of the two series
 * (index 0 or 1) is being edited is stored only as which of two images has a LimeGreen background.
 * The primary and secondary handlers swap those colours and rebind the graph. The initialise
 * handler then flattens the chosen series. Exceptions are reported through App Center Crashes and
 * swallowed, except in the flash write handler.
 */
namespace MyApp.Views.Graphs
{

    using System;
    using MyApp.Models;
    using MyApp.ViewModels;
    using Xamarin.Forms;

    public partial class InjectionDegreesGraphPage : ContentPage
    {
        private async void initialiseGraph_Tapped(
                                                  object sender,
                                                  EventArgs e)
        {
            try
            {
                // Series 0 is the default, and series 1 is used only when the secondary image is
                // highlighted.
                int currentSetIndex = 0;
                if (injectionDegreesSecondaryImage.BackgroundColor == Color.LimeGreen)
                {
                    currentSetIndex = 1;
                }

                var currentDataSet = (System.Collections.Generic.List<MyApp.Models.ChartDataPoint>)chart.Series[currentSetIndex].ItemsSource;
                // The first point of series 2 gives the X position to flatten at. If that series
                // is empty, indexing throws, and the catch logs the error.
                var xAxisAbsoluteValue = ((System.Collections.Generic.List<MyApp.Models.ChartDataPoint>)chart.Series[2].ItemsSource)[0].X;

                // Finds the first point whose X exactly equals that position and copies its Y to
                // every point. For example, Ys of 10, 20 and 30 with the match on the second point
                // all become 20. With no match, nothing changes.
                foreach (var entry in currentDataSet)
                {
                    if (entry.X == xAxisAbsoluteValue)
                    {
                        foreach (var allCurrentXVals in currentDataSet)
                        {
                            allCurrentXVals.Y = entry.Y;
                        }

                        break;
                    }
                }

                chart.Series[currentSetIndex].ItemsSource = currentDataSet;

                this.SetGraphInfoLabel();

                await this.Update();
            }
            catch (Exception err)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
            }
           
        }

        private void injectionDegreesPrimary_Tapped(
                                                    object sender,
                                                    EventArgs e)
        {
            try
            {
                // Acts only when primary is not already selected, so tapping it again does not
                // rebind the graph.
                if (this.injectionDegreesPrimaryImage.BackgroundColor == Color.Transparent)
                {
                    this.injectionDegreesSecondaryImage.BackgroundColor = Color.Transparent;
                    this.injectionDegreesPrimaryImage.BackgroundColor = Color.LimeGreen;
                    this.BindGraph();
                }
            }
            catch (Exception err)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
            }
        }

        private void injectionDegreesSecondary_Tapped(
                                                      object sender,
                                                      EventArgs e)
        {
            try
            {
                // Mirrors the primary handler with the roles reversed.
                if (this.injectionDegreesSecondaryImage.BackgroundColor == Color.Transparent)
                {
                    this.injectionDegreesSecondaryImage.BackgroundColor = Color.LimeGreen; this.injectionDegreesPrimaryImage.BackgroundColor = Color.Transparent;
                    this.BindGraph();
                }
            }
            catch (Exception err)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
            }
        }

        private void flashWrite_Tapped(
                                       object sender,
                                       EventArgs e)
        {
            // Has no try block, so any exception from the callback leaves this handler.
            this.FlashWriteCallback.Invoke();
        }

        private void tuningModePicker_SelectedIndexChanged(
                                                           object sender,
                                                           EventArgs e)
        {
            // A binding context that is not a BaseViewModel throws InvalidCastException, which is
            // logged.
            try
            {
                ((BaseViewModel)this.BindingContext).GraphTuningModeIndex = this.tuningModePicker.SelectedIndex;
            }
            catch (Exception err)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
            }
        }

        private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                var viewModel = (BaseViewModel)this.BindingContext;
                // Toggles the options panel size: 0 opens it at 175, and any other value collapses
                // it to 0.
                if (viewModel.GraphTuneOptionsSize == 0)
                {
                    viewModel.GraphTuneOptionsSize = 175;
                }
                else
                {
                    viewModel.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception err)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
            }
        }
    }

}
