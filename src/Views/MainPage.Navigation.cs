/*
 * Handles what the main dashboard page does when a device turns out to be incompatible, when the
 * user asks to disconnect or exit, and when a dashboard tile is tapped. portalCheck and
 * PerformExit share one teardown sequence. It sets the two private connection flags, waits 200 ms,
 * closes the Bluetooth and Wi-Fi sockets of App.SharedConnectedDevice, gives ConnectionThread up
 * to a second to end, then returns Shell to the absolute "//connect" route. Each tap handler
 * passes a page key to setActiveRealTimePageCallback, builds the target page with the write
 * callbacks it needs, and pushes it onto the navigation stack. A failure is reported to App Center
 * and shown to the user in an alert.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xamarin.Forms;
using MyApp.Models;
using MyApp.ViewModels;
using MyApp.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace MyApp.Views
{
    /// <summary>
    /// The class for interacting with the main dashboard page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// View model handed to the Features and Sensors pages. The Graphs pages get the page's
        /// BindingContext instead, so these two sources must refer to the same object if both kinds
        /// of page are to share state.
        /// </summary>
        BaseViewModel vm;
        /// <summary>
        /// Thread that the teardown sequence joins with a one-second limit. It may be null, and the
        /// join is skipped in that case.
        /// </summary>
        private Thread ConnectionThread;
        /// <summary>
        /// Cleared by every teardown path before the sockets close, so the stop request is never
        /// left behind a pending pause.
        /// </summary>
        private bool PauseDeviceConnectionThread = false;
        /// <summary>
        /// Raised by every teardown path before the 200 ms wait, the socket closes and the join, so
        /// that anything polling it sees the stop request first.
        /// </summary>
        private bool BreakOutOfConnectionLoop = false;


        /// <summary>
        /// Determine if the connected device is compatible with the application
        /// </summary>
        public void portalCheck(string useDeviceSerialNumber, bool allowReconnectPromt, byte[] deviceIDTableData, Product ProductInfo, Product newProductInfo)
        {
            // This outer try only covers scheduling the callback. The callback runs later on the
            // UI thread, so its own failures are caught by the inner try instead.
            try
            {
                // Runs the check on the main thread because it shows an action sheet and may
                // navigate. Callers return before the user has answered.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // A mismatch is only acted on when the new software designation is
                        // non-empty, the version is not "000.00", the designation differs from
                        // ProductInfo, and the hardware designation matches. Example: old SW "A",
                        // new SW "B", same HW shows the prompt. Different HW, an empty designation
                        // or version "000.00" does nothing. A null newProductInfo or ProductInfo
                        // throws here and ends up in the inner catch.
                        if(newProductInfo.SWDesignation != "" && newProductInfo.SWVersion != "000.00" && newProductInfo.SWDesignation != ProductInfo.SWDesignation)
                            if (newProductInfo.HWDesignation == ProductInfo.HWDesignation)
                            {
                                
                                // Offers "Exit" and "Disconnect", with "Cancel" as the cancel
                                // button and no destructive button. The awaited result is the text
                                // of the chosen button, or null if the sheet is dismissed.
                                string action = await DisplayActionSheet("The connected device is not compatible with this LorvaBexConnect application - Please select an action?", "Cancel", null, "Exit", "Disconnect");
                                // A non-blank answer goes to the switch. "Cancel" matches no case
                                // and just returns, leaving the connection in place. A null or
                                // blank answer falls to the else branch, which disconnects anyway.
                                if ((action != null) && (action.Trim() != ""))
                                {
                                    switch (action)
                                    {
                                        // Closes the process main window and then asks
                                        // Xamarin.Forms to quit. No socket is closed on this path.
                                        case "Exit":
                                            Process.GetCurrentProcess().CloseMainWindow();
                                            Application.Current.Quit();
                                            break;
                                        // Teardown step 1: the flags are set before anything is
                                        // closed.
                                        case "Disconnect":
                                            PauseDeviceConnectionThread = false;
                                            BreakOutOfConnectionLoop = true;

                                            // Blocks the calling thread for 200 ms. Inside
                                            // portalCheck that is the UI thread, because this code
                                            // runs in the main-thread callback.
                                            Thread.Sleep(200);

                                            // The Bluetooth socket is closed only when the shared
                                            // device, the socket and its IsConnected state all
                                            // check out. Any null link skips the close.
                                            if (App.SharedConnectedDevice != null)
                                                if (App.SharedConnectedDevice.btSocket != null)
                                                    if (App.SharedConnectedDevice.btSocket.IsConnected)
                                                        App.SharedConnectedDevice.btSocket.Close();
                                            // Unlike the Bluetooth socket, the Wi-Fi socket is
                                            // closed without a connected check. The
                                            // null-conditional chain only guards against a missing
                                            // device or socket.
                                            App.SharedConnectedDevice?.wifiSocket?.Close();

                                            // The join is skipped when the caller is
                                            // ConnectionThread itself, because a thread waiting on
                                            // itself cannot see itself finish. Join(1000) returns
                                            // after one second even if the thread is still
                                            // running.
                                            if (ConnectionThread != null && ConnectionThread != Thread.CurrentThread)
                                                ConnectionThread.Join(1000);

                                            // The "//" prefix makes this an absolute Shell route,
                                            // so the dashboard stack is replaced by the connect
                                            // page rather than pushed over.
                                            await Shell.Current.GoToAsync("//connect");
                                            break;
                                    }
                                    // Reached after Exit, after Disconnect, and after "Cancel".
                                    // For Cancel, no flag or socket has been touched.
                                    return;
                                }
                                else
                                {
                                    // Dismissed sheet (null or blank answer): runs the same
                                    // teardown as "Disconnect" without asking again.
                                    PauseDeviceConnectionThread = false;
                                    BreakOutOfConnectionLoop = true;

                                    Thread.Sleep(200);

                                    if (App.SharedConnectedDevice != null)
                                        if (App.SharedConnectedDevice.btSocket != null)
                                            if (App.SharedConnectedDevice.btSocket.IsConnected)
                                                App.SharedConnectedDevice.btSocket.Close();
                                    App.SharedConnectedDevice?.wifiSocket?.Close();

                                    if (ConnectionThread != null && ConnectionThread != Thread.CurrentThread)
                                        ConnectionThread.Join(1000);

                                    await Shell.Current.GoToAsync("//connect");
                                    return;
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures inside the UI callback, such as a null product record
                        // or a failed navigation. It reports them to App Center before telling the
                        // user.
                        Crashes.TrackError(ex);
                        
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Information", "The connected device SW type and/or version is not compatible!", "OK");
                        });

                        // The reconnect prompt is only offered when the caller allowed it.
                        // ReconnectDevice is called with (true, false) in both catch blocks.
                        if (allowReconnectPromt)
                        {
                            ReconnectDevice(true, false);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached only if scheduling the main-thread callback itself throws. It gives the
                // same report, alert and optional reconnect as the inner catch.
                Crashes.TrackError(ex);

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Information", "The connected device SW type and/or version is not compatible!", "OK");
                });

                if (allowReconnectPromt)
                {
                    ReconnectDevice(true, false);
                }
            }
        }

        /// <summary>
        /// Exit the application via the main screen Disconnect and Exit buttons
        /// </summary>
        public async void PerformExit(bool forceDisconnect)
        {
            // async void, so callers cannot await the teardown. Every exception is caught here and
            // reported to App Center; none is shown to the user.
            try
            {
                // forceDisconnect skips the prompt and goes straight to the full teardown and the
                // return to "//connect".
                if (forceDisconnect)
                {
                    PauseDeviceConnectionThread = false;
                    BreakOutOfConnectionLoop = true;

                    Thread.Sleep(200);

                    if (App.SharedConnectedDevice != null)
                        if (App.SharedConnectedDevice.btSocket != null)
                            if (App.SharedConnectedDevice.btSocket.IsConnected)
                                App.SharedConnectedDevice.btSocket.Close();
                    App.SharedConnectedDevice?.wifiSocket?.Close();

                    if (ConnectionThread != null && ConnectionThread != Thread.CurrentThread)
                        ConnectionThread.Join(1000);

                    await Shell.Current.GoToAsync("//connect");
                }
                else
                {
                    // Here the buttons are ordered "Disconnect" then "Exit". "Cancel", null or
                    // blank leaves the connection as it is.
                    string action = await DisplayActionSheet("Please select an action?", "Cancel", null, "Disconnect", "Exit");
                    // Unlike portalCheck, a dismissed or blank answer does nothing here. Only an
                    // explicit "Disconnect" tears the connection down.
                    if ((action != null) && (action.Trim() != ""))
                    {
                        switch (action)
                        {
                            case "Exit":
                                Process.GetCurrentProcess().CloseMainWindow();
                                Application.Current.Quit();
                                break;
                            case "Disconnect":
                                // Same teardown as the forced path: flags, 200 ms wait, guarded
                                // Bluetooth close, Wi-Fi close, bounded join, absolute navigation.
                                PauseDeviceConnectionThread = false;
                                BreakOutOfConnectionLoop = true;

                                Thread.Sleep(200);

                                if (App.SharedConnectedDevice != null)
                                    if (App.SharedConnectedDevice.btSocket != null)
                                        if (App.SharedConnectedDevice.btSocket.IsConnected)
                                            App.SharedConnectedDevice.btSocket.Close();
                                App.SharedConnectedDevice?.wifiSocket?.Close();

                                if (ConnectionThread != null && ConnectionThread != Thread.CurrentThread)
                                    ConnectionThread.Join(1000);

                                await Shell.Current.GoToAsync("//connect");
                                break;
                        }
                        // Returns after any non-blank choice, including "Cancel", which matched no
                        // case.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only reported. The user gets no alert if the action sheet, teardown or
                // navigation fails.
                Crashes.TrackError(ex);
            }
        }

        #region Navigation tapped supporting functions and events

        #region Main

        /// <summary>
        /// Every handler in this region follows one order: set the page key, build the page, push
        /// it. All except the two matrix pages pass both the flash and graph write callbacks plus
        /// setActiveRealTimePageCallback itself.
        /// </summary>
        private async void waterTempGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The key is passed before the page is built. If construction or the push throws,
                // the key has already been set, and the catch does not reset it.
                setActiveRealTimePageCallback("WaterTemperatureGraph");

                // Casts BindingContext to BaseViewModel. If it is any other type, the cast throws
                // InvalidCastException, which the catch below turns into the navigation alert.
                Page waterTempPage = new Graphs.WaterTempGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                // Navigation.PushAsync stacks the graph on top of the dashboard, so the back
                // button returns here. This differs from the absolute Shell route used for
                // disconnects.
                await Navigation.PushAsync(waterTempPage);
            }
            catch (Exception ex)
            {
                // Any failure while building or pushing the page is reported and then shown as a
                // generic retry message.
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern as the water temperature graph, with the key
        /// "WaterTemperatureCompensationGraph" and WaterTempCompGraphPage.
        /// </summary>
        private async void waterTempCompGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("WaterTemperatureCompensationGraph");

                Page waterTempCompPage = new Graphs.WaterTempCompGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(waterTempCompPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern with the key "TrailingDegreesGraph"; the page type is
        /// TrailingDegreeGraphPage, singular.
        /// </summary>
        private async void trailingDegreesGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("TrailingDegreesGraph");

                Page trailingDegreesPage = new Graphs.TrailingDegreeGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(trailingDegreesPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for the TPS graph, keyed "TPSGraph".
        /// </summary>
        private async void tpsGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("TPSGraph");

                Page tpsPage = new Graphs.TPSGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(tpsPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// The handler name says RPM, the key ends in "RPMPresGraph" and the page is
        /// LambdaTargetVoltsRPMCompGraphPage. These strings must match whatever
        /// setActiveRealTimePageCallback expects.
        /// </summary>
        private async void lambdaTargetVoltsRPMGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("LambdaTargetVoltsRPMPresGraph");

                Page lambdaRPMCompPage = new Graphs.LambdaTargetVoltsRPMCompGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(lambdaRPMCompPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern, keyed "LambdaTargetVoltsManPresGraph", opening
        /// LambdaTargetVoltsManPresGraphPage.
        /// </summary>
        private async void lambdaTargetVoltsManGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("LambdaTargetVoltsManPresGraph");

                Page lambdaManCompPage = new Graphs.LambdaTargetVoltsManPresGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(lambdaManCompPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for injection degrees, keyed "InjectionDegreesGraph".
        /// </summary>
        private async void injectionDegreesGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("InjectionDegreesGraph");

                Page injectionDegreesPage = new Graphs.InjectionDegreesGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(injectionDegreesPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for the fuel setpoint graph, keyed "FuelSetpointGraph".
        /// </summary>
        private async void fuelSetpointGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelSetpointGraph");

                Page fuelSetpointPage = new Graphs.FuelSetpointGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(fuelSetpointPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for the fuel pressure graph, keyed "FuelPressureGraph".
        /// </summary>
        private async void fuelPressureGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelPressureGraph");

                Page fuelPressurePage = new Graphs.FuelPressureGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(fuelPressurePage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// The only graph page that also gets threePartWriteDeviceCallback. Its constructor takes
        /// five arguments, with the three-part callback between the flash and graph callbacks.
        /// </summary>
        private async void fuelLoadGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelLoadGraph");

                // The argument order must match FuelLoadGraphPage's constructor. If a delegate
                // parameter has the wrong type, the call fails to compile rather than misbehaving
                // at run time.
                Page fuelLoadPage = new Graphs.FuelLoadGraphPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(fuelLoadPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for the fuel graph, keyed "FuelGraph".
        /// </summary>
        private async void fuelGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelGraph");

                Page fuelPage = new Graphs.FuelGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(fuelPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for dynamic timing, keyed "DynamicTimingGraph".
        /// </summary>
        private async void dynamicTimingGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("DynamicTimingGraph");

                Page dynamicTimingPage = new Graphs.DynamicTimingGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(dynamicTimingPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for cruise timing, keyed "CruiseTimingGraph".
        /// </summary>
        private async void cruiseTimingGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("CruiseTimingGraph");

                Page cruiseTimingPage = new Graphs.CruiseTimingGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(cruiseTimingPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for charge voltage, keyed "ChargeVoltageGraph".
        /// </summary>
        private async void chargeVoltageGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("ChargeVoltageGraph");

                Page chargeVoltagePage = new Graphs.ChargeVoltageGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(chargeVoltagePage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same pattern for air temperature, keyed "AirTemperatureGraph".
        /// </summary>
        private async void airTempGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("AirTemperatureGraph");

                Page airTempPage = new Graphs.AirTempGraphPage(
                    new Action(flashWriteDeviceCallback),
                    graphWriteDeviceCallback,
                    (BaseViewModel)BindingContext,
                    setActiveRealTimePageCallback);
                await Navigation.PushAsync(airTempPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// The matrix pages differ from the graphs. They get the flash and three-part callbacks and
        /// the BindingContext view model, but neither the graph callback nor
        /// setActiveRealTimePageCallback, so only this handler sets their key.
        /// </summary>
        private async void timingMatrix_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("TimingMatrix");

                // If BindingContext is not a BaseViewModel, the cast fails, the catch shows the
                // alert, and the "TimingMatrix" key has already been set.
                Page timingMatrixPage = new Graphs.TimingMatrixPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    (BaseViewModel)BindingContext);
                await Navigation.PushAsync(timingMatrixPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same as the timing matrix: three-argument constructor, key "FuelMatrix".
        /// </summary>
        private async void fuelMatrix_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelMatrix");

                Page fuelMatrixPage = new Graphs.FuelMatrixPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    (BaseViewModel)BindingContext);
                await Navigation.PushAsync(fuelMatrixPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        #endregion

        #region Features

        /// <summary>
        /// Feature pages get the vm field rather than the BindingContext cast, plus the flash and
        /// three-part callbacks. If vm is null here, null is passed on to the page.
        /// </summary>
        private async void camControl_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The key is "CamControlPAge" exactly as written. Any code comparing against it
                // must use the same spelling.
                setActiveRealTimePageCallback("CamControlPAge");

                Page camControlPage = new Features.CamControlPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(camControlPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for engine limits, keyed "EngineLimitsPage".
        /// </summary>
        private async void engineLimits_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("EngineLimitsPage");

                Page engineLimitsPage = new Features.EngineLimitsPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(engineLimitsPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for lambda control, keyed "LambdaControlPage".
        /// </summary>
        private async void lambdaControl_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("LambdaControlPage");

                Page lambdaPage = new Features.LambdaControlPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(lambdaPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for fuel pump control, keyed "FuelPumpControlPage".
        /// </summary>
        private async void fuelPumpControl_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelPumpControlPage");

                Page fuelPumpPage = new Features.FuelPumpControlPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(fuelPumpPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for flat shift, keyed "FlatShiftPage".
        /// </summary>
        private async void flatShift_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FlatShiftPage");

                Page flatShiftPage = new Features.FlatShiftPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(flatShiftPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for retard, keyed "RetardPage".
        /// </summary>
        private async void retard_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("RetardPage");

                Page retardPage = new Features.RetardPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(retardPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern, keyed "AntiLagPage". The local variable shares its name with the
        /// Features.AntiLagPage type, but the type is fully qualified here.
        /// </summary>
        private async void antilag_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("AntiLagPage");

                Page AntiLagPage = new Features.AntiLagPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(AntiLagPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for launch control, keyed "LaunchControlPage".
        /// </summary>
        private async void launchControl_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("LaunchControlPage");

                Page launchControlPage = new Features.LaunchControlPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(launchControlPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for idle control, keyed "IdleControlPage".
        /// </summary>
        private async void idleControl_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("IdleControlPage");

                Page idleControlPage = new Features.IdleControlPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(idleControlPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for dual injectors, keyed "DualInjectorsPage".
        /// </summary>
        private async void dualInjectors_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("DualInjectorsPage");

                Page dualInjectorsPage = new Features.DualInjectorsPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(dualInjectorsPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern, keyed "FuelStartAndACCTimingPage".
        /// </summary>
        private async void fuelStartACCTiming_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelStartAndACCTimingPage");

                Page fuelStartACCTimingPage = new Features.FuelStartAndACCTimingPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(fuelStartACCTimingPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// One of three pages in this file that also get BuildMenuCallback as a fourth constructor
        /// argument, after vm.
        /// </summary>
        private async void fuelTiming_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("FuelAndTimingPage");

                Page fuelTimingPage = new Features.FuelAndTimingPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm,
                    BuildMenuCallback);
                await Navigation.PushAsync(fuelTimingPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Like the fuel and timing page, this page is passed BuildMenuCallback after vm. It is
        /// keyed "SparkAndTimingPage".
        /// </summary>
        private async void sparkTiming_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("SparkAndTimingPage");

                Page sparkTimingPage = new Features.SparkAndTimingPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm,
                    BuildMenuCallback);
                await Navigation.PushAsync(sparkTimingPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for general purpose outputs, keyed "GeneralPurposeOutputsPage".
        /// </summary>
        private async void generalPurposeOutputs_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("GeneralPurposeOutputsPage");

                Page gpOutputsPage = new Features.GeneralPurposeOutputsPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(gpOutputsPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Same feature pattern for engine information, keyed "EngineInformationPage".
        /// </summary>
        private async void engineInfo_Tapped(object sender, EventArgs e)
        {
            try
            {
                setActiveRealTimePageCallback("EngineInformationPage");

                Page engineInfoPage = new Features.EngineInformationPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm);
                await Navigation.PushAsync(engineInfoPage);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        #endregion

        #region Sensors

        /// <summary>
        /// The only sensor page here. It is built like the feature pages that take
        /// BuildMenuCallback: flash callback, three-part callback, vm, then the menu callback.
        /// </summary>
        private async void cam2_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Keyed "Cam2SensorPage". If the constructor or the push throws, the key stays set
                // and only the alert below follows.
                setActiveRealTimePageCallback("Cam2SensorPage");

                Page cam2Page = new Sensors.Cam2SensorPage(
                    new Action(flashWriteDeviceCallback),
                    threePartWriteDeviceCallback,
                    vm,
                    BuildMenuCallback);
                await Navigation.PushAsync(cam2Page);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        #endregion
        
        #endregion
    }
}
