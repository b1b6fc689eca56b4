/*
 * Runs the start screen where the user picks Bluetooth or Wi-Fi, chooses a paired device and opens
 * a connection held on the app-wide App.SharedConnectedDevice. Connecting runs on a background
 * task that opens the socket and then reads the ID, setup and limit tables through the connection
 * service. The first failed check stops the process and reports through showInfoLable. A device
 * that passes every check has its tables parsed onto the shared object and its name remembered
 * under "LastConnectedDevice", and then MainPage is pushed. A device with no credits goes to
 * portalCheck, which asks the portal service and may write a classification to the device. A map
 * file can be loaded instead, which replaces the shared device with data parsed from the file.
 * Work done off the UI thread posts its control changes through
 * MainThread.BeginInvokeOnMainThread.
 */
using Android.Bluetooth;
using System;
using Xamarin.Forms;
using MyApp.Helpers;
using System.Linq;
using MyApp.Models;
using System.Globalization;
using Xamarin.Essentials;
using MyApp.ViewModels;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Net;

namespace MyApp.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ConnectPage : ContentPage
    {
        /// <summary>
        /// Resolved once when the page is built. Every table read and serial write goes through it,
        /// and it is handed the shared device, whichever socket that device currently holds, so it
        /// serves both Bluetooth and Wi-Fi connections.
        /// </summary>
        private Services.IConnectionService btService = DependencyService.Get<Services.IConnectionService>();
        /// <summary>
        /// Used only by portalCheck to look up and classify a device by its serial number.
        /// </summary>
        private Services.IPortalService portalService = DependencyService.Get<Services.IPortalService>();
        /// <summary>
        /// Assigned only in ScanForDevices. The Bluetooth connect path calls CancelDiscovery on it
        /// and copies it onto the shared device, so that path relies on a scan having run first.
        /// </summary>
        private BluetoothAdapter mBluetoothAdapter;
        /// <summary>
        /// The page's binding context cast to BaseViewModel. It supplies the brand name for labels
        /// and messages and the brand code that a device's customer code must match.
        /// </summary>
        private BaseViewModel vm;

        [Obsolete]
        public ConnectPage()
        {
            // Any failure while building the page is sent to crash tracking and swallowed, so the
            // page can appear with only part of this setup done.
            try
            {
                // Must run before any named control below is touched, because it creates those
                // controls from the XAML.
                InitializeComponent();

                // The package's version code is appended to the label. For example, brand "A",
                // application "B" and version code 12 give "A B.12 Android".
                var mContext = global::Android.App.Application.Context;
                Android.Content.PM.PackageInfo pInfo = mContext.PackageManager.GetPackageInfo(mContext.PackageName, 0);

                vm = (BaseViewModel)BindingContext;
                applicationNameVerionsLabel.Text = vm.BrandName + " " + vm.ApplicationName + "." + pInfo.VersionCode + " Android";

                // The IDs set here are what the rest of the page tests: ID 0 selects the Bluetooth
                // path and ID 1 the Wi-Fi path.
                var connectionMethodPickerList = new System.Collections.Generic.List<MyApp.Models.PickerControlItem>();
                connectionMethodPickerList.Add(new Models.PickerControlItem(Convert.ToInt16(0), "Bluetooth"));
                connectionMethodPickerList.Add(new Models.PickerControlItem(Convert.ToInt16(1), "Wifi"));
                connectionMethodPicker.ItemsSource = connectionMethodPickerList;
                connectionMethodPicker.ItemDisplayBinding = new Binding("Description");
                connectionMethodPicker.SetBinding(Picker.SelectedItemProperty, "ID");
                // Bluetooth is the default method.
                connectionMethodPicker.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Switches the controls to match the chosen method. For Wi-Fi it hides the device list and
        /// scan button and enables Connect straight away. For Bluetooth it starts over with a fresh
        /// shared device and a silent scan, and Connect stays disabled until a device is selected.
        /// </summary>
        public void setupConnectionScreen()
        {
            try
            {
                // ID 1 is the Wi-Fi entry added in the constructor.
                if (((PickerControlItem)connectionMethodPicker.SelectedItem).ID == 1)
                {
                    bluetoothDevicesPicker.IsVisible = false;
                    scanButton.IsVisible = false;
                    connectButton.IsVisible = true;
                    connectButton.IsEnabled = true;
                    connectionInfoLabel.IsVisible = true;
                }
                else
                {
                    bluetoothDevicesPicker.IsVisible = true;
                    scanButton.IsVisible = true;
                    connectButton.IsEnabled = false;
                    connectionInfoLabel.IsVisible = false;

                    // Replaces the whole shared object, which drops any product details or tables
                    // from a previous session. The picker has to be rebound because it still
                    // points at the old collection.
                    App.SharedConnectedDevice = new ConnectedDevice { DeviceList = new ObservableCollection<BluetoothDevice>() };
                    bluetoothDevicesPicker.ItemsSource = App.SharedConnectedDevice.DeviceList;

                    // ScanForDevices is async void, so this call returns at its first await and
                    // the scan finishes later.
                    ScanForDevices(false);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The override has to answer synchronously, so it always consumes the back press. The exit
        /// confirmation is then shown asynchronously on the main thread, and the process closes
        /// only if the user picks "Yes".
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("Confirmation", "Are you sure you want to exit the application?", "Yes", "No"))
                {
                    System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                    Application.Current.Quit();
                }
            });

            // Always return true as a result of OnBackButtonPressed()
            return true;
        }

        /// <summary>
        /// Passes true so that a scan started by the user ends with a success alert, unlike the
        /// silent scan started from setupConnectionScreen.
        /// </summary>
        private void Scan_Clicked(object sender, EventArgs e)
        {
            ScanForDevices(true);
        }

        /// <summary>
        /// Rebuilds the shared device list from the adapter's paired devices and preselects the one
        /// whose name matches the stored last device. A scan started in code passes false and shows
        /// no success alert.
        /// </summary>
        public async void ScanForDevices(bool showSuccesSMessage)
        {
            try
            {
                // Shows the busy state and hides Scan while the list is rebuilt. The normal end of
                // the method and the catch block both put these controls back.
                loadingActivityIndicator.IsRunning = true;
                loadingIndicatorLayout.IsVisible = true;
                scanButton.IsEnabled = false;
                scanButton.IsVisible = false;
                informationFrame.IsVisible = false;
                loadingMessageLabel.Text = "Updating paired device list...";

                // App.SharedConnectedDevice itself is assumed to exist. If it is null, the access
                // throws and the catch block shows the no-devices message.
                if (App.SharedConnectedDevice.DeviceList == null)
                {
                    App.SharedConnectedDevice = new ConnectedDevice { DeviceList = new ObservableCollection<BluetoothDevice>() };
                }
                App.SharedConnectedDevice.DeviceList.Clear();

                mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                if (mBluetoothAdapter == null)
                {
                    showInfoLable("No bluetooth adapter was found on the device.");
                    return;
                }
                // Only devices already paired with the phone are listed. No discovery is run, so
                // unpaired modules never appear.
                var pairedDevices = mBluetoothAdapter.BondedDevices.ToList();

                // index counts the devices added so far. lastUsedIndex stays at -1 when no paired
                // device matches the stored name.
                var index = 0;
                var lastUsedIndex = -1;
                var lastDeviceName = "";

                // The stored value "Wifi" is a marker, not a device name, so it leaves
                // lastDeviceName empty and nothing is preselected.
                if(Application.Current.Properties.ContainsKey("LastConnectedDevice"))
                {
                    if (Application.Current.Properties["LastConnectedDevice"].ToString() != "Wifi")
                    {
                        lastDeviceName = Application.Current.Properties["LastConnectedDevice"].ToString();
                    }
                }
                else
                {
                    // Creates the key with an empty value so that later code can index
                    // Properties["LastConnectedDevice"] without a missing-key error. The save is
                    // not awaited.
                    Application.Current.Properties.Add("LastConnectedDevice", "");
                    Application.Current.SavePropertiesAsync();
                }

                if(lastDeviceName != "Wifi")
                {
                    // Forces the method picker back to Bluetooth while the list is filled.
                    connectionMethodPicker.SelectedIndex = 0;

                    foreach (var item in pairedDevices)
                    {
                        App.SharedConnectedDevice.DeviceList.Add(item);
                        // The names are compared trimmed and lower-cased, so a stored " Module A "
                        // matches a device named "module a". If several paired devices share that
                        // name, the last one wins, because lastUsedIndex is overwritten on each
                        // match.
                        if (lastDeviceName != null && lastDeviceName != "" && item.Name.ToLower().Trim() == lastDeviceName.ToLower().Trim())
                        {
                            lastUsedIndex = index;
                        }
                        index += 1;
                    }
                }

                if (App.SharedConnectedDevice.DeviceList != null && App.SharedConnectedDevice.DeviceList.Count > 0)
                {
                    // Connect is switched on here only when a remembered device was found.
                    // Otherwise it waits for the user's own pick, handled by
                    // bluetoothDevicesPicker_SelectedIndexChanged.
                    if (lastUsedIndex >= 0)
                    {
                        bluetoothDevicesPicker.SelectedIndex = lastUsedIndex;
                        connectButton.IsEnabled = true;
                        connectButton.IsVisible = true;
                    }
                }
                else
                {
                    showInfoLable("No new paired bluetooth devices was detected. Please pair the bluetooth module with your device and try again.");
                }

                scanButton.IsVisible = true;
                scanButton.IsEnabled = true;
                loadingActivityIndicator.IsRunning = false;
                loadingIndicatorLayout.IsVisible = false;

                // The alert is awaited after the controls have been restored, so the screen is
                // usable while it is open.
                if (showSuccesSMessage)
                {
                    await DisplayAlert("Success", "List was refreshed successfully!", "Ok");
                }
            }
            catch (Exception ex)
            {
                // Mirrors the normal ending so that a failed scan does not leave the spinner
                // running or the Scan button hidden.
                scanButton.IsVisible = true;
                scanButton.IsEnabled = true;
                loadingActivityIndicator.IsRunning = false;
                loadingIndicatorLayout.IsVisible = false;

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                showInfoLable("No new paired bluetooth devices was detected. Please pair the bluetooth module with your device and try again.");
            }
        }

        /// <summary>
        /// Connect is shown only while a device is selected. SelectedIndex is -1 when nothing is
        /// selected, for example after the list is cleared.
        /// </summary>
        private void bluetoothDevicesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (bluetoothDevicesPicker.SelectedIndex >= 0)
                    {
                        connectButton.IsEnabled = true;
                        connectButton.IsVisible = true;
                    }
                    else
                    {
                        connectButton.IsEnabled = false;
                        connectButton.IsVisible = false;
                    }
                });
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Connects to the chosen device and validates it, then either opens MainPage or hands over
        /// to portalCheck. The socket work and table reads run inside Task.Run so they do not block
        /// the UI, and every control change inside posts back to the main thread. Each rejection
        /// shows a message and returns from the task. The lines after the await then always restore
        /// Scan and stop the spinner.
        /// </summary>
        async private void connectButton_Clicked(object sender, EventArgs e)
        {
            loadingActivityIndicator.IsRunning = true;
            loadingIndicatorLayout.IsVisible = true;
            scanButton.IsVisible = false;
            informationFrame.IsVisible = false;

            await Task.Run(async () =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    loadingMessageLabel.Text = "Connecting to selected device...";
                });

                try
                {
                    BluetoothDevice btDevice = null;
                    // ID 0 is the Bluetooth entry.
                    if(((PickerControlItem)connectionMethodPicker.SelectedItem).ID == 0)
                    {
                        // Clearing the Wi-Fi socket leaves the Bluetooth socket as the only one
                        // the connection service can use.
                        App.SharedConnectedDevice.wifiSocket = null;

                        // Requires a selected device. With SelectedIndex -1 the indexer throws,
                        // and the general catch reports "Connection failed. Please try again."
                        btDevice = App.SharedConnectedDevice.DeviceList[bluetoothDevicesPicker.SelectedIndex];
                        App.SharedConnectedDevice.SelectedDeviceIndex = bluetoothDevicesPicker.SelectedIndex;

                        App.SharedConnectedDevice.IsBluetooth = true;
                        // Any socket from an earlier attempt is closed before it is replaced, so
                        // the remote module is not left held by two connections.
                        if (App.SharedConnectedDevice.btSocket != null)
                        {
                            App.SharedConnectedDevice.btSocket.Close();
                            App.SharedConnectedDevice.btSocket.Dispose();
                        }
                        
                        global::Android.OS.ParcelUuid[]? uuids = null;

                        // GetUuids is read only when the SDP fetch call returns true. A null or
                        // empty UUID list raises a plain Exception, which ends in the general
                        // failure message.
                        if (btDevice.FetchUuidsWithSdp())
                        {
                            uuids = btDevice.GetUuids();
                        }

                        if (uuids == null || uuids.Length == 0)
                        {
                            throw new Exception();
                        }

                        // The first UUID the device advertises is used as the RFCOMM service to
                        // connect to.
                        var device_UUID = uuids[0].Uuid;

                        App.SharedConnectedDevice.btSocket = btDevice.CreateRfcommSocketToServiceRecord(device_UUID);
                        // An active discovery slows RFCOMM connections, so it is cancelled before
                        // connecting.
                        mBluetoothAdapter.CancelDiscovery();
                        // A refused or timed-out connection throws Java.IO.IOException. The first
                        // catch below shows that exception's message to the user.
                        await App.SharedConnectedDevice.btSocket.ConnectAsync();

                        if (App.SharedConnectedDevice.btSocket.IsConnected == false)
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        App.SharedConnectedDevice.IsBluetooth = false;

                        App.SharedConnectedDevice.btSocket = null;
                        // Wi-Fi uses a plain TCP stream socket to the host and port in
                        // WifiSettings.
                        App.SharedConnectedDevice.wifiSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        
                        // The port text is parsed in base 10 as a 16-bit signed value, so "8080"
                        // gives 8080. Text above 32767 throws OverflowException and ends in the
                        // general failure message.
                        int port = System.Convert.ToInt16(WifiSettings.Port, 10);
                        // The one-second timeouts govern the later table reads and writes on this
                        // socket, not the Connect call below.
                        App.SharedConnectedDevice.wifiSocket.SendTimeout = 1000;
                        App.SharedConnectedDevice.wifiSocket.ReceiveTimeout = 1000;
                        // IPAddress.Parse accepts only a literal address. A host name throws
                        // FormatException and ends in the general failure message.
                        IPEndPoint ep = new IPEndPoint(IPAddress.Parse(WifiSettings.Host), port);
                        App.SharedConnectedDevice.wifiSocket.Connect(ep);

                        if (App.SharedConnectedDevice.wifiSocket.Connected == false)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                loadingActivityIndicator.IsRunning = false;
                                loadingIndicatorLayout.IsVisible = false;
                            });

                            throw new Exception();
                        }
                    }

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        loadingMessageLabel.Text = "Reading ID table...";
                    });

                    // A null result means no ID table was read and falls through to the last else.
                    // A non-null table of the wrong length is treated as an unsupported device
                    // version.
                    byte[]? idTableData = btService.ReadProductTable(App.SharedConnectedDevice);

                    if (idTableData != null && idTableData.Length != DeviceHelper.ProductTableLength)
                    {
                        //V2.0 Check
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            loadingActivityIndicator.IsRunning = false;
                            loadingIndicatorLayout.IsVisible = false;
                        });

                        // showInfoLable posts to the main thread itself, so it can be called from
                        // inside this background task.
                        showInfoLable("Only V1.0 devices supported. Please connect to another device and try again.");
                        
                        return;
                    }
                    else if (idTableData != null && idTableData.Length == DeviceHelper.ProductTableLength)
                    {

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            loadingMessageLabel.Text = "Reading Setup table...";
                        });

                        byte[]? deviceSetupTableData = btService.ReadSetupDataTable(App.SharedConnectedDevice);
                        // The setup table must be exactly SetupTableLength bytes long before any
                        // of its bytes are indexed.
                        if (deviceSetupTableData != null && deviceSetupTableData.Length == DeviceHelper.SetupTableLength)
                        {
                            // The three bytes are joined as decimal text. Bytes 0,0,0 give "000"
                            // and the device counts as unlocked, while 0,1,0 gives "010" and
                            // blocks the connection. Any non-zero byte among the three causes the
                            // block.
                            if (deviceSetupTableData[236].ToString() + deviceSetupTableData[237].ToString() + deviceSetupTableData[238].ToString() != "000")
                            {
                                //locked device
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // The alert is not awaited. Scan is restored in the same
                                    // posted action.
                                    DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                    scanButton.IsVisible = true;
                                    loadingActivityIndicator.IsRunning = false;
                                    loadingIndicatorLayout.IsVisible = false;
                                });

                                return;
                            }

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                loadingMessageLabel.Text = "Reading Limit table...";
                            });

                            byte[]? deviceLimitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                            // Unlike the other two tables, the limit table only has to be
                            // non-empty. Its length is not checked.
                            if (deviceLimitTableData != null && deviceLimitTableData.Length > 0)
                            {
                                // The ID table is parsed only now, after all three tables have
                                // been read successfully.
                                App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(idTableData);
                                App.SharedConnectedDevice.mBluetoothAdapter = mBluetoothAdapter;

                                var protocolVersion = App.SharedConnectedDevice.ProductDetails.SoftwareVersion;
                                // The two version parts are joined with a dot and parsed with the
                                // invariant culture. Software 1 and protocol 0 give 1.0 and pass,
                                // while 1 and 5 give 1.5 and are rejected below.
                                var actualVersion = Convert.ToDouble(protocolVersion + "." + App.SharedConnectedDevice.ProductDetails.ProtocolVersion, CultureInfo.InvariantCulture);
                                // The four serial parts run from the highest to the lowest, each
                                // zero-padded to three digits. Parts 12, 3, 45 and 200 give "012
                                // 003 045 200". This text is shown in messages and sent to the
                                // portal.
                                var confirmedDeviceSerial = App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber3.ToString().PadLeft(3, '0') + " " + App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber2.ToString().PadLeft(3, '0') + " " + App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber1.ToString().PadLeft(3, '0') + " " + App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber0.ToString().PadLeft(3, '0');
                                var continueProcess = false;

                                if (actualVersion != 1.0)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        loadingActivityIndicator.IsRunning = false;
                                        loadingIndicatorLayout.IsVisible = false;
                                    });

                                    showInfoLable("The device version is not compatible with " + vm.BrandName + " V1.0");
                                    
                                    return;
                                }

                                // The customer code worked out from the ID table must equal the
                                // brand code of the running app.
                                if (App.SharedConnectedDevice.ProductDetails.CalculatedCustomerCode != vm.BrandCode)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        loadingActivityIndicator.IsRunning = false;
                                        loadingIndicatorLayout.IsVisible = false;
                                    });

                                    showInfoLable("The device is not compatible with " + vm.BrandName + " Android software");
                                    
                                    return;
                                }

                                // Only release IDs 1 and 14 go on. Any other ID shows the message
                                // for its case, and an ID with no case leaves the information
                                // frame showing whatever text it already held.
                                if (App.SharedConnectedDevice.ProductDetails.ProductReleaseID != 1 &&
                                    App.SharedConnectedDevice.ProductDetails.ProductReleaseID != 14)
                                {

                                    switch (App.SharedConnectedDevice.ProductDetails.ProductReleaseID)
                                    {
                                        case 0:
                                            showInfoLable("The device is not initialised. Please visit a dealer to get the device initialised!");
                                            break;
                                        case 2:
                                        case 15:
                                            // "N1" formats with the current culture to one decimal
                                            // place, for example 1.0 as "1.0".
                                            showInfoLable("The device is not compatible with ECU software. Please open the TCU V" + actualVersion.ToString("N1") + " software package after the application closes.");
                                            break;
                                        case 3:
                                            showInfoLable("The cam controller device is not currently supported.");
                                            break;
                                        case 4:
                                            showInfoLable("The device is not compatible with ECU software. Please open the Throttle By Wire V" + actualVersion.ToString("N1") + " software package after the application closes.");
                                            break;
                                        case 5:
                                            showInfoLable("The simulator device is not currently supported.");
                                            break;
                                        case 6:
                                            showInfoLable("The device is not compatible with ECU software. Please open the Boost Controller V" + actualVersion.ToString("N1") + " software package after the application closes.");
                                            break;
                                        case 11:
                                            showInfoLable("The device is not compatible with ECU software. Please open the WiFi Module V" + actualVersion.ToString("N1") + " software package after the application closes.");
                                            break;
                                        default:
                                            break;
                                    }

                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        loadingActivityIndicator.IsRunning = false;
                                        loadingIndicatorLayout.IsVisible = false;
                                    });

                                    MainThread.BeginInvokeOnMainThread(() => informationFrame.IsVisible = true);

                                    return;
                                }
                                else
                                {
                                    // A device with credits goes straight on. One without them
                                    // gets the message below and is then passed to portalCheck,
                                    // which shows its own confirmation dialog.
                                    if (App.SharedConnectedDevice.ProductDetails.Credits > 0)
                                    {
                                        continueProcess = true;
                                    }
                                    else
                                    {
                                        showInfoLable("The device(" + confirmedDeviceSerial + ") hardware class is not initialised. Please contact your service provider.");
                                    }

                                    if (continueProcess)
                                    {
                                        // Parsing the tables, saving the last device and
                                        // navigating all run together on the main thread, so the
                                        // controls read here are accessed on their own thread.
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(deviceSetupTableData);
                                            App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(deviceLimitTableData);
                                            App.SharedConnectedDevice.LimitTableByteArray = deviceLimitTableData;

                                            if (connectionMethodPicker.SelectedIndex == 0)
                                            {
                                                // The stored value is replaced with the device name
                                                // whenever it differs from the picker's selected
                                                // item text. The save is not awaited.
                                                if (Application.Current.Properties["LastConnectedDevice"].ToString() != bluetoothDevicesPicker.SelectedItem.ToString())
                                                {
                                                    Application.Current.Properties["LastConnectedDevice"] = btDevice.Name;
                                                    Application.Current.SavePropertiesAsync();
                                                }
                                            }
                                            else
                                            {
                                                // Wi-Fi connections store the marker "Wifi", which
                                                // ScanForDevices skips when it preselects a device.
                                                if (Application.Current.Properties["LastConnectedDevice"].ToString() != "Wifi")
                                                {
                                                    Application.Current.Properties["LastConnectedDevice"] = "Wifi";
                                                    Application.Current.SavePropertiesAsync();
                                                }
                                            }

                                            // Not awaited. The code after the background task
                                            // still runs and stops the spinner.
                                            Navigation.PushAsync(new MainPage());
                                        });
                                    }
                                    else
                                    {
                                        // btDevice is null on the Wi-Fi path, so the name passed
                                        // here is null in that case.
                                        portalCheck(confirmedDeviceSerial, deviceSetupTableData, deviceLimitTableData, btDevice?.Name);
                                    }
                                }
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    loadingActivityIndicator.IsRunning = false;
                                    loadingIndicatorLayout.IsVisible = false;
                                });

                                showInfoLable("Connection failed.(Invalid device - No limit table data returned). Please connect to another device and try again.");
                                return;
                            }
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                loadingActivityIndicator.IsRunning = false;
                                loadingIndicatorLayout.IsVisible = false;
                            });

                            showInfoLable("Connection failed.(Invalid device - No setup table data returned). Please connect to another device and try again.");
                        }
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            loadingActivityIndicator.IsRunning = false;
                            loadingIndicatorLayout.IsVisible = false;
                        });

                        showInfoLable("Connection failed.(Invalid device - No ID table data returned). Please connect to another device and try again.");
                    }

                }
                catch (Java.IO.IOException ioException)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        loadingActivityIndicator.IsRunning = false;
                        loadingIndicatorLayout.IsVisible = false;
                    });

                    showInfoLable("Connection failed. (" + ioException.Message.ToString() + "). Please turn your your device off and on again and try again.");
                }
                catch (Exception ex)
                {
                    // Every other failure, including the plain Exceptions thrown above, is sent to
                    // crash tracking and shown as a generic failure.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        loadingActivityIndicator.IsRunning = false;
                        loadingIndicatorLayout.IsVisible = false;
                    });

                    showInfoLable("Connection failed. Please try again.");
                }
            });
            // The await resumes on the UI context, so Scan can be set directly here. This runs
            // after every outcome of the task, success included.
            scanButton.IsVisible = true;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                loadingActivityIndicator.IsRunning = false;
                loadingIndicatorLayout.IsVisible = false;
            });
        }

        /// <summary>
        /// Called from the background connect task for a device with no credits. It posts a
        /// confirmation dialog to the main thread, and if the user agrees it fetches the portal
        /// record off the UI thread. When the record allows classification, the classification is
        /// written to the device, the portal is told, and the ID table is read again. The device
        /// then opens only if the portal record marks it as mobile capable.
        /// </summary>
        public void portalCheck(string useDeviceSerialNumber ,byte[] deviceSetupTableData, byte[] deviceLimitTableData, string btName)
        {
            try
            {
                // These locals are captured by the lambdas below and read after the portal call
                // fills them.
                PortalDevice portalDetails = null;
                bool allowOpen = false;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    loadingActivityIndicator.IsRunning = false;
                    loadingIndicatorLayout.IsVisible = false;
                    
                    // The spinner is stopped before the dialog so it does not run behind it.
                    // Choosing Cancel goes to the not-enabled message at the end.
                    var result = await DisplayAlert("Portal Confirmation", "The device is not mobile capable. Do you want to confirm portal details? Please note that this will use data!", "Confirm", "Cancel");
                    if (result)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            loadingActivityIndicator.IsRunning = true;
                            loadingIndicatorLayout.IsVisible = true;
                            loadingMessageLabel.Text = "Retrieving portal details over the internet...";
                        });

                        await Task.Run(async () =>
                        {
                            // The portal is queried by the formatted serial and by the hardware
                            // release ID worked out from the ID table. A null result skips
                            // recovery and leads to the not-enabled message.
                            portalDetails = portalService.GetPortalDetails(useDeviceSerialNumber, App.SharedConnectedDevice.ProductDetails.CalculatedHardwareReleaseID);
                            if (portalDetails != null && portalDetails.ForceAllowClassification)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    loadingMessageLabel.Text = "Recovering device...";
                                });

                                // If the classification data cannot be built, nothing is written
                                // and the method goes straight to the mobile-capable check.
                                var buildData = DeviceHelper.BuildClassification(portalDetails, App.SharedConnectedDevice.ProductDetails);
                                if (buildData != null)
                                {
                                    // The classification bytes are sent over the current
                                    // connection, with 250 as the service's third argument.
                                    byte[]? sendDataRes = btService.WriteToSerial(buildData, App.SharedConnectedDevice, 250);

                                    // The reply must be non-empty and start with 0xF9. Otherwise
                                    // recovery stops here with a failure alert and the device is
                                    // not opened.
                                    if (sendDataRes == null || sendDataRes.Length == 0 || sendDataRes[0] != 0xF9)
                                    {
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            loadingActivityIndicator.IsRunning = false;
                                            loadingIndicatorLayout.IsVisible = false;
                                            DisplayAlert("Failure", "The device recovery failed due to no upgrade initiation code returned. Please reconnect and try again.", "Close");
                                        });
                                        return;
                                    }

                                    // The portal marks the device as classified. Only a call that
                                    // succeeds and returns the value 1 counts as accepted.
                                    var res = portalService.ClassifyDevice(portalDetails.DeviceID, useDeviceSerialNumber);
                                    if (res.Success && res.Value == 1)
                                    {
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            loadingMessageLabel.Text = "Confriming ID table data...";
                                        });

                                        byte[]? testProductDataStoreResponse = btService.ReadProductTable(App.SharedConnectedDevice);
                                        if (testProductDataStoreResponse != null)
                                        {
                                            // The ID table is read again, and the freshly parsed
                                            // details replace those captured before the write.
                                            App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(testProductDataStoreResponse);

                                            MainThread.BeginInvokeOnMainThread(() =>
                                            {
                                                loadingActivityIndicator.IsRunning = false;
                                                loadingIndicatorLayout.IsVisible = false;
                                                DisplayAlert("Success", "The device was recovered successfully!", "Close");
                                            });
                                        }
                                        else
                                        {
                                            MainThread.BeginInvokeOnMainThread(() =>
                                            {
                                                loadingActivityIndicator.IsRunning = false;
                                                loadingIndicatorLayout.IsVisible = false;
                                                DisplayAlert("Warning", "The device setup data was not read after the operation. Please reconnect your device!", "Close");
                                            });
                                        }
                                    }
                                    else
                                    {
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            loadingActivityIndicator.IsRunning = false;
                                            loadingIndicatorLayout.IsVisible = false;
                                            DisplayAlert("Failure", "The device recovery failed due to no upgrade initiation code returned. Please reconnect and try again.", "Close");
                                        });
                                    }
                                }
                            }

                            // This test uses the portal record fetched before any recovery, so a
                            // successful recovery does not by itself open the device.
                            if (allowOpen || (portalDetails != null && portalDetails.MobileCapable))
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    informationFrame.IsVisible = false;
                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(deviceSetupTableData);
                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(deviceLimitTableData);
                                    App.SharedConnectedDevice.LimitTableByteArray = deviceLimitTableData;

                                    if (connectionMethodPicker.SelectedIndex == 0)
                                    {
                                        // Stores the name passed in from connectButton_Clicked
                                        // whenever the stored value differs from the picker's
                                        // selected item text. Wi-Fi stores "Wifi".
                                        if (Application.Current.Properties["LastConnectedDevice"].ToString() != bluetoothDevicesPicker.SelectedItem.ToString())
                                        {
                                            Application.Current.Properties["LastConnectedDevice"] = btName;
                                            Application.Current.SavePropertiesAsync();
                                        }
                                    }
                                    else
                                    {
                                        if (Application.Current.Properties["LastConnectedDevice"].ToString() != "Wifi")
                                        {
                                            Application.Current.Properties["LastConnectedDevice"] = "Wifi";
                                            Application.Current.SavePropertiesAsync();
                                        }
                                    }

                                    Navigation.PushAsync(new MainPage());
                                });
                            }
                            else
                            {
                                // Reached when the portal returned nothing or the record is not
                                // mobile capable.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    loadingActivityIndicator.IsRunning = false;
                                    loadingIndicatorLayout.IsVisible = false;
                                });
                                showInfoLable("The device(" + useDeviceSerialNumber + ") is not enabled for mobile use. Please contact your service provider.");
                            }
                        });
                    }
                    else
                    {
                        showInfoLable("The device(" + useDeviceSerialNumber + ") is not enabled for mobile use. Please contact your service provider.");
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts to the main thread, so background tasks can call it directly. Each call replaces
        /// the previous text and shows the information frame.
        /// </summary>
        public void showInfoLable(string message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                informationFrame.IsVisible = true;
                informationLabel.Text = message;
            });
        }

        /// <summary>
        /// Loads a saved map file instead of a live device. The product and setup data are parsed
        /// from the file's text, and MainPage is opened with no socket attached.
        /// </summary>
        async void fileButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                PickOptions options = new PickOptions()
                {
                    PickerTitle = "Please select a map file"
                };

                // The result is null when the user cancels or when the picker throws, so either
                // case ends quietly here.
                var fileResult = await PickAndShow(options);

                string mapFileReadString = "";

                if (fileResult != null)
                {
                    if (fileResult.FileName != null)
                    {
                        // The extension check ignores case. Any other file name gets the
                        // invalid-file alert.
                        if (fileResult.FileName.EndsWith(".ezecu", StringComparison.OrdinalIgnoreCase))
                        {
                            System.Text.Encoding? fileEncoding = System.Text.Encoding.GetEncoding(1252);
                            if (fileEncoding != null)
                            {
                                // The whole file is read as code page 1252 text and passed as one
                                // string to the DeviceHelper file readers.
                                using (var reader = new System.IO.StreamReader(fileResult.FullPath, fileEncoding))
                                {
                                    mapFileReadString = reader.ReadToEnd();
                                }

                                // An empty file shows the invalid-file alert instead of opening a
                                // device with no data.
                                if (mapFileReadString != null && mapFileReadString != "" && mapFileReadString.Length > 0)
                                {
                                    // Both sockets are left null and an empty LimitTable is used,
                                    // because the file gives no limit table. The device list is
                                    // carried over from the previous shared object, which
                                    // therefore must not be null, or the catch below records the
                                    // error.
                                    App.SharedConnectedDevice = new ConnectedDevice
                                    {
                                        btSocket = null,
                                        wifiSocket = null,
                                        ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(DeviceHelper.ReadProductDataFromFile(mapFileReadString)),
                                        SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(DeviceHelper.ReadSetupDataFromFile(mapFileReadString)),
                                        LimitTableData = new LimitTable(),
                                        DeviceList = App.SharedConnectedDevice.DeviceList
                                    };

                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        Navigation.PushAsync(new MainPage());
                                    });
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert("Error", "An error occured reading the selected file. Please ensure that you are opening a valid .ezecu file", "Close");
                                    });
                                }
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Encoding Failure", "The device encoding was not found. File was not read!", "Close");
                                });
                            }
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Error", "An error occured reading the selected file. Please ensure that you are opening a valid .ezecu file", "Close");
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns null both when the user dismisses the picker and when picking throws. Errors are
        /// sent to crash tracking first.
        /// </summary>
        private async Task<FileResult> PickAndShow(PickOptions options)
        {
            try
            {
                var result = await FilePicker.PickAsync(options);
                if (result != null)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        private void termsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushAsync(new TermsConditionsPage());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void settingsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Settings receives this page's view model. Its other two arguments are null.
                Navigation.PushAsync(new SettingsPage(vm, null, null));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void connectionMethodPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every change of method rebuilds the controls. Choosing Bluetooth also resets the
            // shared device and starts a silent scan.
            setupConnectionScreen();
        }
    }
}
