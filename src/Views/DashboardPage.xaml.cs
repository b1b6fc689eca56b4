/*
 * Shows a dashboard of digital panels bound to the given view model, with two copies of the
 * layout: a horizontal grid used when the page is wider than tall and a vertical grid used
 * otherwise. The constructor stores the two callbacks, caches the current size, picks the grid and
 * sets each panel's visibility from the limit and setup tables of App.SharedConnectedDevice.
 * OnSizeAllocated then re-picks the grid whenever the allocated size changes, and the two click
 * handlers only forward to the stored callbacks. Every method catches any exception and reports it
 * through App Center Crashes instead of letting it propagate.
 */
using System;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Last size seen by the page; OnSizeAllocated compares new sizes against these so
        /// UpdateLayout runs only on a real change.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Supplied by the creator of the page and invoked only by the click handlers; a null
        /// callback throws there and is caught and reported like any other error.
        /// </summary>
        Action ExitCallback;
        Action OfflineModeCallback;

        public DashboardPage(BaseViewModel vm, Action exitCallback, Action offlineModeCallback)
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;
                ExitCallback = exitCallback;
                OfflineModeCallback = offlineModeCallback;

                // Xamarin.Forms reports Width and Height as -1 before the first layout pass, so
                // the initial UpdateLayout sees -1 > -1 as false and shows the vertical grid; the
                // first OnSizeAllocated then differs from -1 and corrects the choice.
                width = Width;
                height = Height;
                UpdateLayout();
                BuildDashboard();
            }
            catch (Exception ex)
            {
                // If InitializeComponent throws, the page still exists but its named controls may
                // be null, and later calls fail into their own catch blocks.
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                // The base call runs first so the page's normal layout still happens even when the
                // size is unchanged.
                base.OnSizeAllocated(width, height);

                // Example: rotating from 400x800 to 800x400 differs in both values and switches to
                // the horizontal grid, while repeated allocations of the same size skip
                // UpdateLayout.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void UpdateLayout()
        {
            try
            {
                // Strictly greater, so a square size such as 500x500 keeps the vertical grid;
                // exactly one of the two grids is visible after each call.
                if (width > height)
                {
                    horizontalGridView.IsVisible = true;
                    verticalGridView.IsVisible = false;
                }
                else
                {
                    horizontalGridView.IsVisible = false;
                    verticalGridView.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Public and sets every panel explicitly in both branches, so calling it again after the
        /// device tables change refreshes all visibilities. Each sensor's horizontal and vertical
        /// panels always get the same value, so switching orientation keeps the same set of panels.
        /// </summary>
        public void BuildDashboard()
        {
            try
            {
                // A panel is hidden when both limit-table bounds are 255 or the setup-table mode
                // is 0; the middle clause matches the same min and max of 255 as the first.
                // Example: min 255, max 3 and setup mode 2 shows the lambda panels, while the same
                // limits with mode 0 hide them.
                if ((App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax && App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.LambdaSensorMode == 0))
                {
                    lambdaDigitalPanelHorizontal.IsVisible = false;
                    lambdaDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    lambdaDigitalPanelHorizontal.IsVisible = true;
                    lambdaDigitalPanelVertical.IsVisible = true;
                }
                // Same rule as lambda, using the MAP limit bounds and setup mode.
                if ((App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.MapSensorModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == App.SharedConnectedDevice.LimitTableData.MapSensorModeMax && App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.MapSensorMode == 0))
                {
                    mapDigitalPanelHorizontal.IsVisible = false;
                    mapDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    mapDigitalPanelHorizontal.IsVisible = true;
                    mapDigitalPanelVertical.IsVisible = true;
                }
                // Same limit check, but the setup value is a bool, so the panels hide when
                // real-time injector activation is false. One switch controls four panels:
                // injector and injector duty, in both orientations.
                if ((App.SharedConnectedDevice.LimitTableData.InjectorRealtimeActivateMin == 255 && App.SharedConnectedDevice.LimitTableData.InjectorRealtimeActivateMax == 255) || (App.SharedConnectedDevice.LimitTableData.InjectorRealtimeActivateMin == App.SharedConnectedDevice.LimitTableData.InjectorRealtimeActivateMax && App.SharedConnectedDevice.LimitTableData.InjectorRealtimeActivateMin == 255) || (!App.SharedConnectedDevice.SetupTableData.InjectorRealtimeActivate))
                {
                    injectorDigitalPanelHorizontal.IsVisible = false;
                    injectorDutyDigitalPanelHorizontal.IsVisible = false;
                    injectorDigitalPanelVertical.IsVisible = false;
                    injectorDutyDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    injectorDigitalPanelHorizontal.IsVisible = true;
                    injectorDutyDigitalPanelHorizontal.IsVisible = true;
                    injectorDigitalPanelVertical.IsVisible = true;
                    injectorDutyDigitalPanelVertical.IsVisible = true;
                }

                // Same rule as lambda, using the TPS limit bounds and setup mode.
                if ((App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax && App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.TPSSensorMode == 0))
                {
                    tpsDigitalPanelHorizontal.IsVisible = false;
                    tpsDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    tpsDigitalPanelHorizontal.IsVisible = true;
                    tpsDigitalPanelVertical.IsVisible = true;
                }
                // Same rule as lambda, using the POT selection type bounds and setup value.
                if ((App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax == 255) || (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 255) || (App.SharedConnectedDevice.SetupTableData.POTSelectionType == 0))
                {
                    potDigitalPanelHorizontal.IsVisible = false;
                    potDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    potDigitalPanelHorizontal.IsVisible = true;
                    potDigitalPanelVertical.IsVisible = true;
                }
                // Timing reads only the limit table, with no setup-table check, and hides for two
                // pairs of bounds: both 255, or both 0 in the else-if below. Example: min 0 and
                // max 1 matches neither and shows the timing panels.
                if ((App.SharedConnectedDevice.LimitTableData.TimingRealtimeActivateMin == 255 && App.SharedConnectedDevice.LimitTableData.TimingRealtimeActivateMax == 255))
                {
                    timingDigitalPanelHorizontal.IsVisible = false;
                    timingDigitalPanelVertical.IsVisible = false;
                }
                else if ((App.SharedConnectedDevice.LimitTableData.TimingRealtimeActivateMin == 0 && App.SharedConnectedDevice.LimitTableData.TimingRealtimeActivateMax == 0))
                {
                    timingDigitalPanelHorizontal.IsVisible = false;
                    timingDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    timingDigitalPanelHorizontal.IsVisible = true;
                    timingDigitalPanelVertical.IsVisible = true;
                }

                // Same rule as lambda, using the water temperature limit bounds and setup mode.
                if ((App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax && App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode == 0))
                {
                    waterTemperatureDigitalPanelHorizontal.IsVisible = false;
                    waterTemperatureDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    waterTemperatureDigitalPanelHorizontal.IsVisible = true;
                    waterTemperatureDigitalPanelVertical.IsVisible = true;
                }
                // Altitude reads only the limit table: it hides only when both calibration bounds
                // are 255, whatever the setup table holds.
                if ((App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin == 255 && App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax == 255) || (App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin == App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax && App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin == 255))
                {
                    altitudeDigitalPanelHorizontal.IsVisible = false;
                    altitudeDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    altitudeDigitalPanelHorizontal.IsVisible = true;
                    altitudeDigitalPanelVertical.IsVisible = true;
                }
                // Same rule as lambda, using the fuel pressure limit bounds and setup mode.
                if ((App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == 255 && App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax && App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.FuelPressureMode == 0))
                {
                    fuelDigitalPanelHorizontal.IsVisible = false;
                    fuelDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    fuelDigitalPanelHorizontal.IsVisible = true;
                    fuelDigitalPanelVertical.IsVisible = true;
                }
                // Same rule as lambda, using the air temperature limit bounds and setup mode.
                if ((App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax && App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.AirTempSensorMode == 0))
                {
                    airTemperatureDigitalPanelHorizontal.IsVisible = false;
                    airTemperatureDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    airTemperatureDigitalPanelHorizontal.IsVisible = true;
                    airTemperatureDigitalPanelVertical.IsVisible = true;
                }
                // Same rule as lambda, using the battery limit bounds and setup mode.
                if ((App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax == 255) || (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax && App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == 255) || (App.SharedConnectedDevice.SetupTableData.BatterySensorMode == 0))
                {
                    batteryDigitalPanelHorizontal.IsVisible = false;
                    batteryDigitalPanelVertical.IsVisible = false;
                }
                else
                {
                    batteryDigitalPanelHorizontal.IsVisible = true;
                    batteryDigitalPanelVertical.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // A failure partway, for example a null device or table, leaves the panels already
                // handled with their new visibility and every later panel with its previous one.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Forwards the tap to the offline-mode callback given to the constructor; any exception
        /// from the callback is reported here rather than reaching the event source.
        /// </summary>
        void OfflineMode_Clicked(object sender, EventArgs e)
        {
            try
            {
                OfflineModeCallback();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Forwards the tap to the exit callback given to the constructor, with the same reporting
        /// of exceptions.
        /// </summary>
        void ExitThread_Clicked(object sender, EventArgs e)
        {
            try
            {
                ExitCallback();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
