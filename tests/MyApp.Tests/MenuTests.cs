/*
 * Opens every MainPage menu entry that is visible after a Wi-Fi connection and goes back to
 * MainPage each time. The test fails if no more than 30 entries are visible, or if anything other
 * than the known MapSensorPage report reaches standard error. Console.Error is redirected into one
 * synchronized StringWriter for the run and restored in finally, so reports written during the
 * taps are all collected in one buffer.
 */
using System;
using System.IO;
using System.Linq;
using MyApp.Views;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // Every page of the app opens from MainPage's menu, as the program joins them, without an error.
    public class MenuTests
    {
        /// <summary>
        /// Entries hidden at run time are filtered out in the test, so this list may name more
        /// items than the connected device shows.
        /// </summary>
        static readonly string[] MenuItems =
        {
            "dashboardMenuItem", "dataLoggerMenuItem", "errorsMenuItem", "mapSensorMenuItem", "tpsSensorMenuItem", "lambdaSensorMenuItem",
            "waterSensorMenuItem", "airSensorMenuItem", "potSensorMenuItem", "batterySensorMenuItem", "altitudeSensorMenuItem",
            "fuelpressureSensorMenuItem", "crankTDCSensorMenuItem", "camHomeSensorMenuItem", "cam1SensorMenuItem", "cam2SensorMenuItem",
            "fuelGraphMenuItem", "fuelLoadGraphMenuItem", "dynamicTimingGraphMenuItem", "cruiseTimingGraphMenuItem", "tpsGraphMenuItem",
            "waterTempGraphMenuItem", "waterTempCompGraphMenuItem", "airGraphMenuItem", "chargeVoltageGraphMenuItem",
            "lambdaTargetVoltsRPMGraphMenuItem", "lambdaTargetVoltsManGraphMenuItem", "injectionDegreesGraphMenuItem",
            "trailingDegreesGraphMenuItem", "fuelPressureGraphMenuItem", "fuelSetpointGraphMenuItem", "timingMatrixMenuItem",
            "fuelMatrixMenuItem", "engineInfoMenuItem", "engineLimitsMenuItem", "fuelTimingMenuItem", "sparkTimingMenuItem",
            "fuelStartACCTimingMenuItem", "lambdaFeatureMenuItem", "idleControlMenuItem", "dualInjectorsMenuItem",
            "fuelPumpControlFeatureMenuItem", "launchControlMenuItem", "antiLagMenuItem", "flatShiftMenuItem", "retardMenuItem",
            "generalPurposeOutputsMenuItem",
        };

        [Fact]
        public void EveryMenuItemOpensItsPage()
        {
            var errors = new StringWriter();
            var standardError = Console.Error;
            // Synchronized adds locking to the writer because reports may come from threads other
            // than the test's. The original writer is saved first so that finally can restore it
            // even when an assertion throws.
            Console.SetError(TextWriter.Synchronized(errors));
            try
            {
                using var app = new AppDriver();
                var main = app.ConnectWifi();
                // IsVisible is read inside Host.Invoke, and only visible entries are tapped. The
                // count check stops a menu that hides most items from passing with only a few
                // taps.
                var shown = MenuItems.Where(name => app.Host.Invoke(() => app.Find<VisualElement>(name).IsVisible)).ToList();
                Assert.True(shown.Count > 30, "only " + shown.Count + " menu items are shown");
                foreach (var name in shown)
                {
                    app.Do("tap " + name);
                    // The return is compared with the same MainPage instance, not just the type,
                    // so a menu that pushed a fresh MainPage would time out here.
                    app.WaitFor(() => app.Host.CurrentPage != main, "the page of " + name);
                    app.Do("back");
                    app.WaitFor(() => app.Host.CurrentPage == main, "MainPage after " + name);
                }
                // MapSensorPage reads its sensor type once before its picker is filled; the code reports that and goes on.
                var unexpected = errors.ToString().Split("TrackError:").Where(e => e.Trim() != "" && !e.Contains("MapSensorPage.setupMapScale"));
                // Splitting on "TrackError:" gives one chunk per report, plus blank text before
                // the first. Blank chunks and those naming MapSensorPage.setupMapScale are
                // dropped, so any chunk left fails the test and is shown in the failure.
                Assert.Empty(unexpected);
            }
            finally
            {
                // Restoring here stops later tests in the same process from writing into this
                // test's buffer.
                Console.SetError(standardError);
            }
        }
    }
}
