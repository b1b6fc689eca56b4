/*
 * Reconnects to the device over Bluetooth RFCOMM or a TCP socket, then reads and validates its
 * product, real-time, setup and limit tables before handing the page back to the user.
 * PerformAttemptReconnect posts UI changes to the main thread, and all blocking I/O runs on a
 * single Task.Run worker. State flows through App.SharedConnectedDevice: the previous
 * ProductDetails is captured first and compared with the freshly read one. That comparison decides
 * whether the device restarted, was swapped or changed firmware. Rejected cases show an alert and,
 * when allowReconnectPromt is set, call ReconnectDevice(true, forceAuto); success stores all
 * tables, runs PerformCheckLimits, sends ReloadPage and clears PauseDeviceConnectionThread.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Models;
using MyApp.Helpers;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Being async void, callers cannot await it or observe its failures, so the try/catch
        /// inside is where connection and read errors end up. allowReconnectPromt decides whether
        /// failure paths call ReconnectDevice(true, forceAuto). forceAuto selects the automatic
        /// mode, which waits a second per attempt and can be cancelled through forceAutoThreadExit.
        /// </summary>
        public async void PerformAttemptReconnect(bool allowReconnectPromt, bool forceAuto)
        {
            bool forceExit = false;

            // The awaited worker sits inside this try. An exception thrown inside Task.Run is
            // rethrown at the await, so a failed Connect, a bad port or host string, or a
            // malformed table all reach the catch at the bottom.
            try
            {

                //CREATE NEW CONNECTION
                MainThread.BeginInvokeOnMainThread(() =>
                {

                    // Xamarin.Essentials runs this action at once when the caller is already on
                    // the main thread and queues it otherwise. In automatic mode the options
                    // buttons are shown with the lost-connection message; a manual reconnect hides
                    // them.
                    if (forceAuto)
                    {
                        vm.ShowOptionsButtons = true;
                        vm.LoadingIndicatorMessage = "Connection lost, attempting reconnect...";
                    }
                    else
                    {
                        vm.ShowOptionsButtons = false;
                        vm.LoadingIndicatorMessage = "Reconnecting device...";
                    }

                    vm.ShowLoadingIndicator = true;

                });

                // Blocking socket and table reads run on this pool thread. UI work inside it goes
                // through MainThread.BeginInvokeOnMainThread, which returns without waiting, so
                // the worker can reach ReconnectDevice before a queued alert has even appeared.
                await Task.Run(() =>
                {

                    if (forceAuto)
                    {
                        Thread.Sleep(1000); //one attempt a second while the device is away
                        // When forceAutoThreadExit is set during the one-second wait, this attempt
                        // stops before any connection is opened. The flag is cleared so that it
                        // cancels only this attempt.
                        if (forceAutoThreadExit)
                        {
                            forceAutoThreadExit = false;
                            return;
                        }
                    }

                    // Set only when the transport reports a connected socket; it gates the whole
                    // table-reading phase below.
                    bool IsConnected = false;

                    // The transport is chosen by App.SharedConnectedDevice.IsBluetooth. The
                    // Bluetooth branch stores its socket on that shared object only once it is
                    // connected, while the Wi-Fi branch stores its new socket before connecting.
                    if (App.SharedConnectedDevice.IsBluetooth)
                    {

                        var MAC_adapter = App.SharedConnectedDevice.mBluetoothAdapter;
                        Android.Bluetooth.BluetoothSocket MAC_socket = null;

                        // The device to reconnect is the entry at SelectedDeviceIndex in
                        // DeviceList, so both must still describe the earlier selection. An index
                        // outside the list throws and ends in the catch.
                        Android.Bluetooth.BluetoothDevice MAC_device = App.SharedConnectedDevice.DeviceList[App.SharedConnectedDevice.SelectedDeviceIndex];
                        Android.OS.ParcelUuid[] uuids = null;
                        // FetchUuidsWithSdp only asks Android to start a service discovery and
                        // reports whether it started; GetUuids returns the UUIDs already cached
                        // for the device, which can be null. Without any UUID no socket is created
                        // and IsConnected stays false.
                        if (MAC_device.FetchUuidsWithSdp())
                        {

                            uuids = MAC_device.GetUuids();
                        }

                        if (uuids != null && uuids.Length > 0)
                        {


                            // The RFCOMM socket targets the first UUID in the cached array, so the
                            // order of that array decides which service is used.
                            MAC_socket = MAC_device.CreateRfcommSocketToServiceRecord(uuids[0].Uuid);
                            // Discovery is cancelled before Connect because an ongoing Bluetooth
                            // scan slows down a new connection.
                            MAC_adapter.CancelDiscovery();
                            // Connect blocks until the link is made and throws if it cannot be
                            // made, which sends control to the outer catch.
                            MAC_socket.Connect();


                            if (MAC_socket.IsConnected)
                            {
                                // The socket and adapter replace the shared ones only after
                                // IsConnected confirms the link, so a failed attempt leaves the
                                // previous btSocket in place.
                                App.SharedConnectedDevice.btSocket = MAC_socket;
                                App.SharedConnectedDevice.mBluetoothAdapter = MAC_adapter;
                                IsConnected = true;
                            }
                        }
                    }
                    else
                    {
                        // A fresh IPv4 TCP socket replaces the shared wifiSocket on every attempt,
                        // before it is known whether the connection succeeds.
                        App.SharedConnectedDevice.wifiSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        // Convert.ToInt16 with base 10 parses the port text, so only values up to
                        // 32767 fit. "8080" gives 8080, while "40000" throws an OverflowException
                        // and non-numeric text throws a FormatException, and both are handled by
                        // the outer catch.
                        int portNumber = Convert.ToInt16(WifiSettings.Port, 10);

                        // These timeouts bound each later Send and Receive to 1000 ms. They do not
                        // limit the Connect call below, which waits as long as the operating
                        // system allows.
                        App.SharedConnectedDevice.wifiSocket.SendTimeout = 1000;
                        App.SharedConnectedDevice.wifiSocket.ReceiveTimeout = 1000;

                        // IPAddress.Parse needs a literal dotted address and throws a
                        // FormatException on a host name. Because the socket is InterNetwork, the
                        // address must be IPv4 for Connect to work.
                        var endPoint = new IPEndPoint(IPAddress.Parse(WifiSettings.Host), portNumber);

                        App.SharedConnectedDevice.wifiSocket.Connect(endPoint);

                        if (App.SharedConnectedDevice.wifiSocket.Connected)
                        {
                            IsConnected = true;
                        }

                    }

                    // Only a connected socket leads into the table reads; otherwise the else
                    // branch at the end hides the indicator and may prompt for a reconnect.
                    if (IsConnected)
                    {

                        // The 10-second window starts here, after the connection is made. The loop
                        // repeats only while the product table read returns nothing, and every
                        // path that gets a product table ends with break or return, so at most one
                        // validation pass runs.
                        DateTime timeoutDateTime = DateTime.Now;
                        while (DateTime.Now < timeoutDateTime.AddSeconds(10.0) && forceExit == false)
                        {

                            // In automatic mode a cancel request also stops the reads here. Unlike
                            // the check before connecting, this one leaves the flag set.
                            if (forceAuto && forceAutoThreadExit)
                            {
                                break;
                            }

                            // A null or empty product table is not treated as an error: the loop
                            // simply reads it again until the 10 seconds run out. After that the
                            // worker ends without an alert or a reconnect prompt.
                            var productTableData = btService.ReadProductTable(App.SharedConnectedDevice);

                            if (productTableData != null && productTableData.Length > 0)
                            {

                                // productInfo0 is the product info from the previous connection,
                                // captured before it is overwritten below. A null value means this
                                // is the first connection. It is the reference used to detect a
                                // restart, a different device or new firmware.
                                var productInfo0 = App.SharedConnectedDevice.ProductDetails;

                                var productInfo = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);

                                // The version is built as the text "Software.Protocol" and parsed
                                // with the invariant culture, so the dot is always the decimal
                                // separator. Software 1 with protocol 0 gives "1.0", which is 1.0
                                // and passes; software 2 with protocol 3 gives 2.3 and is
                                // rejected.
                                var productVersion = Convert.ToDouble(productInfo.SoftwareVersion.ToString() + "." + productInfo.ProtocolVersion.ToString(), CultureInfo.InvariantCulture);

                                // Only a product version of exactly 1.0 is accepted; any other
                                // value shows the invalid-device alert and stops this attempt.
                                if (productVersion != 1.0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        vm.ShowLoadingIndicator = false;
                                        // DisplayAlert returns a task that is not awaited here, so
                                        // the lambda finishes at once and the alert stays open
                                        // while the worker carries on.
                                        DisplayAlert("Invalid Device", "The device is not a valid ECU device. Please connect an ECU and reconnect or choose another option!", "Close");
                                    });

                                    // Most rejections below follow this same shape: the alert is
                                    // shown on the main thread, ReconnectDevice(true, forceAuto)
                                    // is called from the worker if allowed, and break ends the
                                    // loop.
                                    if (allowReconnectPromt)
                                    {
                                        ReconnectDevice(true, forceAuto);
                                    }

                                    break;
                                }

                                // The display serial lists parts 3 down to 0, each padded to three
                                // digits and separated by spaces, so parts of 1, 23, 4 and 56 give
                                // "001 023 004 056". It is used only by portalCheck and the
                                // StartupScope hand-off.
                                var deviceSerialNumber = productInfo.DeviceSerialNumber3.ToString().PadLeft(3, '0') + " " + productInfo.DeviceSerialNumber2.ToString().PadLeft(3, '0') + " " + productInfo.DeviceSerialNumber1.ToString().PadLeft(3, '0') + " " + productInfo.DeviceSerialNumber0.ToString().PadLeft(3, '0');

                                // The device's calculated customer code must equal vm.BrandCode;
                                // vm.BrandName appears in the message when it does not.
                                if (productInfo.CalculatedCustomerCode != vm.BrandCode)
                                {
                               
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        vm.ShowLoadingIndicator = false;
                                        DisplayAlert("Invalid Device", "The device brand is not compatible with " + vm.BrandName + " Android software", "Ok");
                                    });

                                    if (allowReconnectPromt)
                                    {
                                        ReconnectDevice(true, forceAuto);
                                    }

                                    break;

                                }

                                // Only the LIN_HYBRID and LIN_PHEV releases continue. Other
                                // releases named in the switch get a specific message, and a
                                // release ID not listed there gets no alert at all.
                                if (productInfo.ProductReleaseID != ReleaseIndexValue.LIN_HYBRID && productInfo.ProductReleaseID != ReleaseIndexValue.LIN_PHEV)
                                {

                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {

                                        switch (productInfo.ProductReleaseID) {
                                            case ReleaseIndexValue.UNINITIALISED_RELEASE_INDEX_VALUE: DisplayAlert("Invalid Device", "The device is not initialised. Please visit a dealer to get the device initialised!", "Ok"); break;
                                            case ReleaseIndexValue.LIN_UNIVERSAL_OBD:
                                            // ToString("N1") prints the version with one decimal
                                            // in the current culture, so 2.3 shows as "2.3", or as
                                            // "2,3" under a culture that uses a decimal comma.
                                            case ReleaseIndexValue.LIN_UNIVERSAL_OBD_V2: DisplayAlert("Invalid Device", "The device is not compatible with ECU software. Please open the TCU V" + productVersion.ToString("N1") + " software package after the application closes.", "Ok"); break;
                                            case ReleaseIndexValue.LIN_CAM_CONTROL: DisplayAlert("Invalid Device", "The cam controller device is not currently supported.", "Ok"); break;
                                            case ReleaseIndexValue.DRV_ETC_V1_0: DisplayAlert("Invalid Device", "The device is not compatible with ECU software. Please open the Throttle By Wire V" + productVersion.ToString("N1") + " software package after the application closes.", "Ok"); break;
                                            case ReleaseIndexValue.ECU_SIMULATOR: DisplayAlert("Invalid Device", "The simulator device is not currently supported.", "Ok"); break;
                                            case ReleaseIndexValue.DRV_TURBO_ACTUATOR_V1_0: DisplayAlert("Invalid Device", "The device is not compatible with ECU software. Please open the Boost Controller V" + productVersion.ToString("N1") + " software package after the application closes.", "Ok"); break;
                                            case ReleaseIndexValue.ECU_WIFI_COMMUNICATION_CONTROLLER: DisplayAlert("Invalid Device", "The device is not compatible with ECU software. Please open the WiFi Module V" + productVersion.ToString("N1") + " software package after the application closes.", "Ok"); break;
                                            default: break;
                                        }

                                    });

                                    if (allowReconnectPromt)
                                    {
                                        ReconnectDevice(true, forceAuto);
                                    }

                                    break;

                                }

                                // The new product info becomes the shared ProductDetails before
                                // portalCheck runs. productInfo0 keeps the old one for the
                                // comparisons that follow.
                                App.SharedConnectedDevice.ProductDetails = productInfo;

                                // portalCheck receives the display serial, the prompt flag, the
                                // raw table and both the old and new product info. It is skipped
                                // on a first connection, where productInfo0 is null.
                                if (productInfo0 != null)
                                    portalCheck(deviceSerialNumber, allowReconnectPromt, productTableData, productInfo0, productInfo);

                                // A device without positive credits skips every table read and
                                // goes to the portal confirmation in the else branch at the end.
                                if (App.SharedConnectedDevice.ProductDetails.Credits > 0)
                                {

                                    // The real-time table is required: a null result stops the
                                    // attempt. Its 15-byte form with 250 at index 9 is what marks
                                    // a device restart further down.
                                    var realTimeData = btService.ReadRealTimeTable(App.SharedConnectedDevice);

                                    if (realTimeData == null)
                                    {
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {

                                            vm.ShowLoadingIndicator = false;

                                            DisplayAlert("Realtime Error", "The device restart state could not be read.", "Close");

                                        });

                                        if (allowReconnectPromt)
                                        {
                                            ReconnectDevice(true, forceAuto);
                                        }

                                        break;

                                    }


                                    // The setup table is read once here, used by the lock checks,
                                    // and later parsed when the tables are stored.
                                    var setupTable = btService.ReadSetupDataTable(App.SharedConnectedDevice);

                                    // Bytes 236 to 238 are joined as decimal text and compared
                                    // with "000". A nonzero byte never prints as a lone "0", so
                                    // the text is "000" only when all three bytes are zero: 0,0,0
                                    // passes while 0,12,0 gives "0120" and counts as locked. This
                                    // early check applies only to a table of exactly 1794 bytes; a
                                    // null table or one of another length passes it.
                                    if(setupTable!=null && setupTable.Length==1794 && (setupTable[236].ToString() + setupTable[237].ToString() + setupTable[238].ToString())!="000")
                                    {

                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            vm.ShowLoadingIndicator = false;
     
                                            DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                        });

                                        if (allowReconnectPromt)
                                        {
                                            ReconnectDevice(true, forceAuto);
                                        }

                                        break;
                                    }


                                    // With an offline map, the worker skips the limit table and
                                    // the restart comparisons and returns straight after queuing
                                    // ShowUploadDownloadConfirm.
                                    if (vm.OfflineMap)
                                    {
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            // needsDownload uses the same restart marker as below:
                                            // a 15-byte real-time table whose byte 9 is 250. It is
                                            // passed as the first argument.
                                            var needsDownload = realTimeData.Length == 15 && realTimeData[9] == 250;
                                            ShowUploadDownloadConfirm(needsDownload, false, true);
                                        });

                                        return;
                                    }


                                    // A first connection is one with no earlier ProductDetails. It
                                    // chooses between comparing against the old device and the
                                    // handling for a fresh connection.
                                    bool IsFirstConnection = productInfo0 == null;

                                    // A 15-byte real-time table with 250 at index 9 marks a
                                    // restarted device, the same code 250 that is logged as
                                    // "Device restarted" below. Any other length or value takes
                                    // the else branch.
                                    if (realTimeData.Length == 15 && realTimeData[9] == 250)
                                    {

                                        // Every path inside this block ends with break, so the
                                        // lock check after it runs only on a first connection.
                                        if (!IsFirstConnection)
                                        {

                                            // Same-device check: the four serial parts of the new
                                            // and old product info are each turned into text,
                                            // joined without padding or separators, and compared
                                            // as strings.
                                            if (productInfo.DeviceSerialNumber3.ToString() + productInfo.DeviceSerialNumber2.ToString() + productInfo.DeviceSerialNumber1.ToString() + productInfo.DeviceSerialNumber0.ToString() == productInfo0.DeviceSerialNumber3.ToString() + productInfo0.DeviceSerialNumber2.ToString() + productInfo0.DeviceSerialNumber1.ToString() + productInfo0.DeviceSerialNumber0.ToString())
                                            {

                                                // On the same device, a changed firmware program
                                                // reloads all tables directly. It skips the restart
                                                // log entry, the hardware release alert and the
                                                // pending-changes check.
                                                if (productInfo.FirmwareProgramNo != productInfo0.FirmwareProgramNo)
                                                {

                                                    // The status text is queued before the blocking read
                                                    // so the indicator names the table being read.
                                                    MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });
                                                    var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                    // A missing or empty limit table fails the attempt
                                                    // before anything else is stored. The shared setup
                                                    // and limit tables therefore keep their previous
                                                    // values.
                                                    if (limitTable == null || limitTable.Length == 0)
                                                    {

                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {

                                                            DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                            vm.ShowLoadingIndicator = false;

                                                        });


                                                        if (allowReconnectPromt)
                                                        {
                                                            ReconnectDevice(true, forceAuto);
                                                        }

                                                        break;

                                                    }

                                                    // ProductDetails is parsed again from the same bytes
                                                    // rather than reusing productInfo. The setup and
                                                    // limit tables are then parsed, and the raw limit
                                                    // bytes are kept too. All four are stored before the
                                                    // UI is touched and before ReloadPage is sent.
                                                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                                    App.SharedConnectedDevice.LimitTableByteArray = limitTable;


                                                    // Hiding the connection image and running
                                                    // PerformCheckLimits happen on the main thread, with
                                                    // the new limit data already in place.
                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {
                                                        deviceConnectionImage.IsVisible = false;
                                                        PerformCheckLimits();
                                                    });

                                                    // MessagingCenter sends ReloadPage with this page as
                                                    // sender and a null argument. It is sent from the
                                                    // worker thread, after the shared tables are
                                                    // updated.
                                                    MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                    // PauseDeviceConnectionThread is cleared only once
                                                    // the tables are stored; no failure path in this
                                                    // method touches it.
                                                    PauseDeviceConnectionThread = false;

                                                    // The 250 ms pause separates the reload message from
                                                    // the final icon and indicator update queued next.
                                                    Thread.Sleep(250);

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {

                                                        vm.IconIndicator = "gif_connected.gif";

                                                        vm.ShowLoadingIndicator = false;

                                                    });

                                                    break;
                                                }

                                                // With no unsaved edits pending, the restart is
                                                // logged as an information entry with code 250. When
                                                // edits are pending, no entry is added and the
                                                // pending prompt below follows instead.
                                                if (!ChangesDetectedToBeCommittedToRAM)
                                                {

                                                    var errorCode = new RealTimeError();
                                                    errorCode.Code = 250;
                                                    errorCode.Type = RealTimeErrorType.Information;
                                                    errorCode.Description = "Device restarted";
                                                    addErrorCode(errorCode);
                                                }

                                                // A different calculated hardware release only
                                                // raises an alert; processing continues with the new
                                                // data.
                                                if (productInfo.CalculatedHardwareReleaseID != productInfo0.CalculatedHardwareReleaseID)
                                                {
                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {
                                                        DisplayAlert("Alert", "The hardware release differs. The new settings be loaded", "OK");
                                                    });
                                                }

                                                // Pending edits on a restarted device end the
                                                // attempt here. The icon turns to pending,
                                                // ShowUploadDownloadConfirm gets true as its first
                                                // argument, and no limit table is read.
                                                if (ChangesDetectedToBeCommittedToRAM)
                                                {
                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {
                                                        vm.IconIndicator = "gif_pending.gif";

                                                        ShowUploadDownloadConfirm(true, false, false);
                                                    });


                                                    break;
                                                }

                                                // Same device, restarted, with unchanged firmware
                                                // and nothing pending: the limit table is read and
                                                // all tables reloaded with the same steps as the
                                                // firmware-change path.
                                                MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                                var limitTable0 = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                if (limitTable0 == null || limitTable0.Length == 0)
                                                {

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {

                                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                        vm.ShowLoadingIndicator = false;

                                                    });

                                                    if (allowReconnectPromt)
                                                    {
                                                        ReconnectDevice(true, forceAuto);
                                                    }

                                                    break;

                                                }

                                                App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable0);
                                                App.SharedConnectedDevice.LimitTableByteArray = limitTable0;

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    deviceConnectionImage.IsVisible = false;
                                                    PerformCheckLimits();
                                                });

                                                MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                PauseDeviceConnectionThread = false;

                                                Thread.Sleep(250);

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {

                                                    vm.IconIndicator = "gif_connected.gif";

                                                    vm.ShowLoadingIndicator = false;

                                                });

                                                break;

                                            }

                                            // This is a restart with a different serial. The setup
                                            // table is indexed here without a length check, so a
                                            // null table or one shorter than 239 bytes throws and
                                            // the outer catch handles it.
                                            if (setupTable[236].ToString() + setupTable[237].ToString() + setupTable[238].ToString() != "000")
                                            {

                                                MainThread.BeginInvokeOnMainThread(() => {

                                                    DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");

                                                    vm.ShowLoadingIndicator = false;

                                                });

                                                if (allowReconnectPromt)
                                                {
                                                    ReconnectDevice(true, forceAuto);
                                                }

                                                break;

                                            }
                                            else
                                            {

                                                MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                                var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                if (limitTable == null || limitTable.Length == 0)
                                                {

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {

                                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                        vm.ShowLoadingIndicator = false;

                                                    });

                                                    if (allowReconnectPromt)
                                                    {
                                                        ReconnectDevice(true, forceAuto);
                                                    }

                                                    break;

                                                }

                                                App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                                App.SharedConnectedDevice.LimitTableByteArray = limitTable;

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    deviceConnectionImage.IsVisible = false;
                                                    PerformCheckLimits();
                                                });

                                                MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                PauseDeviceConnectionThread = false;

                                                Thread.Sleep(250);

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {

                                                    vm.IconIndicator = "gif_connected.gif";

                                                    vm.ShowLoadingIndicator = false;

                                                });

                                                break;
                                            }
                                        }

                                        // A restart on a first connection gets the lock check,
                                        // then the tables are loaded as on the other success
                                        // paths.
                                        if (setupTable[236].ToString() + setupTable[237].ToString() + setupTable[238].ToString() != "000")
                                        {

                                            MainThread.BeginInvokeOnMainThread(() =>
                                            {

                                                DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                                vm.ShowLoadingIndicator = false;

                                            });

                                            if (allowReconnectPromt)
                                            {
                                                ReconnectDevice(true, forceAuto);
                                            }

                                            break;
                                        }
                                        else
                                        {

                                            MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                            var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                            if (limitTable == null || limitTable.Length == 0)
                                            {

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {

                                                    DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                    vm.ShowLoadingIndicator = false;

                                                });

                                                if (allowReconnectPromt)
                                                {
                                                    ReconnectDevice(true, forceAuto);
                                                }

                                                break;

                                            }

                                            App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                            App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                            App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                            App.SharedConnectedDevice.LimitTableByteArray = limitTable;

                                            MainThread.BeginInvokeOnMainThread(() =>
                                            {
                                                deviceConnectionImage.IsVisible = false;
                                                PerformCheckLimits();
                                            });

                                            MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                            PauseDeviceConnectionThread = false;

                                            Thread.Sleep(250);

                                            MainThread.BeginInvokeOnMainThread(() =>
                                            {

                                                vm.IconIndicator = "gif_connected.gif";

                                                vm.ShowLoadingIndicator = false;

                                            });

                                            break;
                                        }


                                    }
                                    else
                                    {

                                        // No restart marker was found in the real-time table. The
                                        // handling below again splits on first connection, serial
                                        // and firmware.
                                        if (!IsFirstConnection)
                                        {

                                            // A different serial is handled like a new device: a
                                            // lock check, then a full load.
                                            if (productInfo.DeviceSerialNumber3.ToString() + productInfo.DeviceSerialNumber2.ToString() + productInfo.DeviceSerialNumber1.ToString() + productInfo.DeviceSerialNumber0.ToString() != productInfo0.DeviceSerialNumber3.ToString() + productInfo0.DeviceSerialNumber2.ToString() + productInfo0.DeviceSerialNumber1.ToString() + productInfo0.DeviceSerialNumber0.ToString())
                                            {

                                                if (setupTable[236].ToString() + setupTable[237].ToString() + setupTable[238].ToString() != "000")
                                                {

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {

                                                        DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                                        vm.ShowLoadingIndicator = false;

                                                    });

                                                    if (allowReconnectPromt)
                                                    {
                                                        ReconnectDevice(true, forceAuto);
                                                    }

                                                    break;
                                                }
                                                else
                                                {

                                                    MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                                    var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                    if (limitTable == null || limitTable.Length == 0)
                                                    {

                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {

                                                            DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                            vm.ShowLoadingIndicator = false;

                                                        });

                                                        if (allowReconnectPromt)
                                                        {
                                                            ReconnectDevice(true, forceAuto);
                                                        }

                                                        break;

                                                    }

                                                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                                    App.SharedConnectedDevice.LimitTableByteArray = limitTable;

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {
                                                        deviceConnectionImage.IsVisible = false;
                                                        PerformCheckLimits();
                                                    });

                                                    MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                    PauseDeviceConnectionThread = false;

                                                    Thread.Sleep(250);

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {

                                                        vm.IconIndicator = "gif_connected.gif";

                                                        vm.ShowLoadingIndicator = false;

                                                    });

                                                    break;

                                                }


                                            }
                                            else
                                            {

                                                // On the same device without a restart, a firmware
                                                // program change forces a lock check and a full
                                                // load. The same firmware goes on to the
                                                // pending-changes check instead.
                                                if (productInfo.FirmwareProgramNo != productInfo0.FirmwareProgramNo)
                                                {

                                                    if (setupTable[236].ToString() + setupTable[237].ToString() + setupTable[238].ToString() != "000")
                                                    {

                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {

                                                            DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                                            vm.ShowLoadingIndicator = false;

                                                        });

                                                        if (allowReconnectPromt)
                                                        {
                                                            ReconnectDevice(true, forceAuto);
                                                        }

                                                        break;
                                                    }
                                                    else
                                                    {
                                                        MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                                        var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                        if (limitTable == null || limitTable.Length == 0)
                                                        {

                                                            MainThread.BeginInvokeOnMainThread(() =>
                                                            {

                                                                DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                                vm.ShowLoadingIndicator = false;

                                                            });

                                                            if (allowReconnectPromt)
                                                            {
                                                                ReconnectDevice(true, forceAuto);
                                                            }


                                                            break;

                                                        }

                                                        App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                        App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                        App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                                        App.SharedConnectedDevice.LimitTableByteArray = limitTable;
                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {
                                                            deviceConnectionImage.IsVisible = false;
                                                            PerformCheckLimits();
                                                        });

                                                        MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                        PauseDeviceConnectionThread = false;

                                                        Thread.Sleep(250);

                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {

                                                            vm.IconIndicator = "gif_connected.gif";

                                                            vm.ShowLoadingIndicator = false;

                                                        });

                                                        break;

                                                    }

                                                }
                                                else
                                                {

                                                    // Unsaved edits on a device without the restart
                                                    // marker lead to ShowUploadDownloadConfirm with
                                                    // false as its first argument, where the restart
                                                    // case passes true. No tables are read.
                                                    if (ChangesDetectedToBeCommittedToRAM)
                                                    {
                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {
                                                            vm.IconIndicator = "gif_pending.gif";
                                                            ShowUploadDownloadConfirm(false, false, false);
                                                        });


                                                        break;

                                                    }
                                                    else
                                                    {
                                                        // With nothing pending, the limit table is read and
                                                        // all tables are reloaded as on the other success
                                                        // paths.
                                                        MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                                        var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                        if (limitTable == null || limitTable.Length == 0)
                                                        {

                                                            MainThread.BeginInvokeOnMainThread(() =>
                                                            {

                                                                DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                                vm.ShowLoadingIndicator = false;

                                                            });

                                                            if (allowReconnectPromt)
                                                            {
                                                                ReconnectDevice(true, forceAuto);
                                                            }

                                                            break;

                                                        }

                                                        App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                        App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                        App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                                        App.SharedConnectedDevice.LimitTableByteArray = limitTable;

                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {
                                                            deviceConnectionImage.IsVisible = false;
                                                            PerformCheckLimits();
                                                        });

                                                        MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                        PauseDeviceConnectionThread = false;

                                                        Thread.Sleep(250);

                                                        MainThread.BeginInvokeOnMainThread(() =>
                                                        {

                                                            vm.IconIndicator = "gif_connected.gif";

                                                            vm.ShowLoadingIndicator = false;

                                                        });

                                                        break;

                                                    }
                                                }

                                            }

                                        }
                                        else
                                        {

                                            // This branch is a first connection without the
                                            // restart marker.
                                            if (setupTable[236].ToString() + setupTable[237].ToString() + setupTable[238].ToString() != "000")
                                            {

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {

                                                    DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                                    vm.ShowLoadingIndicator = false;

                                                });

                                                if (allowReconnectPromt)
                                                {
                                                    ReconnectDevice(true, forceAuto);
                                                }

                                                break;
                                            }
                                            else
                                            {

                                                MainThread.BeginInvokeOnMainThread(() => { vm.LoadingIndicatorMessage = "Reading Limit table..."; });

                                                var limitTable = btService.ReadLimitTable(App.SharedConnectedDevice);

                                                if (limitTable == null || limitTable.Length == 0)
                                                {

                                                    MainThread.BeginInvokeOnMainThread(() =>
                                                    {

                                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                                        vm.ShowLoadingIndicator = false;

                                                    });

                                                    if (allowReconnectPromt)
                                                    {
                                                        ReconnectDevice(true, forceAuto);
                                                    }

                                                    break;

                                                }

                                                App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);
                                                App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTable);
                                                App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTable);
                                                App.SharedConnectedDevice.LimitTableByteArray = limitTable;

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    deviceConnectionImage.IsVisible = false;
                                                    PerformCheckLimits();
                                                });

                                                MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                                PauseDeviceConnectionThread = false;

                                                Thread.Sleep(250);

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {

                                                    vm.IconIndicator = "gif_connected.gif";

                                                    vm.ShowLoadingIndicator = false;      
                                                    
                                                    // Only this success path adds the map-integrity
                                                    // alert, which is queued after the connected icon
                                                    // and indicator update.
                                                    DisplayAlert("Map Data Integrity","The ECU was connected to software before and the map was not saved to Flash. " +
                                                        "This means that the Map data that is now displayed may not be the same as the Map data that is saved in the Flash memory of the ECU. " +
                                                        "You may continue as is or you need to cycle the power on the ECU and restart the software.","Ok");
                                                });

                                                break;
                                            }

                                        }

                                    }

                                }
                                else
                                {

                                    // When credits are not above zero, the device is reported as
                                    // having an uninitialised hardware class and no tables are
                                    // read.
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        vm.ShowLoadingIndicator = false;
                                        DisplayAlert("Invalid Device", "The device hardware class is not initialised. Please contact your service provider.", "Ok");

                                    });

                                    // A StartupScope carries the page, the display serial, the
                                    // prompt flag, the old and new product info and the raw
                                    // product table. Its ConfirmPortalDetails method is queued on
                                    // the main thread after the alert queued just before it, and
                                    // ReconnectDevice is not called on this path.
                                    MainThread.BeginInvokeOnMainThread(new StartupScope { page = this, useDeviceSerialNumber = deviceSerialNumber, allowReconnectPromt = allowReconnectPromt, ProductInfo = productInfo0, newProductInfo = productInfo, deviceIDTableData = productTableData }.ConfirmPortalDetails);

                                    break;

                                }

                            }

                        }

                    }
                    else
                    {

                        // The transport finished without throwing but did not report a connection.
                        // The indicator is hidden and, if allowed, a reconnect prompt follows.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            vm.ShowLoadingIndicator = false;

                        });


                        if (allowReconnectPromt)
                        {
                            ReconnectDevice(true, forceAuto);
                        }

                    }


                });

            }
            catch (Exception ex)
            {

                // The exception is reported to App Center Crashes before the UI is reset. This
                // also covers failures on the worker, since they surface at the await.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    vm.ShowLoadingIndicator = false;

                });

                // A thrown failure gets the same reconnect prompt as a rejected device, using the
                // same forceAuto value.
                if (allowReconnectPromt)
                {
                    ReconnectDevice(true, forceAuto);
                }

            }

        }

    }
}
