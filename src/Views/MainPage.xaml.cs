/*
 * Binds the shared connected device's callbacks to this page, builds the menu and rebuilds it
 * whenever a "ReloadPage" message arrives, then picks the connected or offline state from the
 * socket of the device's active transport. If that socket exists, a background thread running
 * ConnectionDoWork is started. Otherwise the page is marked as an offline map. StartupScope holds
 * the values that PerformStartupActions needs and runs it after asking the main thread to show the
 * loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MyApp.Models;
using MyApp.Services;
using MyApp.ViewModels;
using MyApp.Views.Sensors;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Services are resolved through DependencyService once per page instance, when the fields
        /// are initialized.
        /// </summary>
        private IConnectionService btService = DependencyService.Get<IConnectionService>();
        private IPortalService portalService = DependencyService.Get<IPortalService>();
        private ILocalFileProvider fileProviderService = DependencyService.Get<ILocalFileProvider>();
        private List<DeviceCommand> commands = new List<DeviceCommand>();
        private TPSSensorPage tpsSensorPage;
        private string activeRealTimePage = "MainPage";
        private DateTime lastActiveConnectionTime = DateTime.Now;
        private int PollCounter;
        private byte LastErrorCode;
        private bool forceAutoThreadExit = false;
        private bool ClosingApplication = false;
        private bool IgnoreDeviceRestart = false;
        private bool ChangesDetectedToBeCommittedToRAM = false;
        private double width;
        private double height;

        public MainPage()
        {
            InitializeComponent();

            vm = new BaseViewModel();
            BindingContext = vm;

            // The stored value is converted on each construction, and reading a key that was never
            // stored throws.
            PollCounter = Convert.ToInt32(Application.Current.Properties["MaxPollErrorCount"]);

            // With no shared device, the callbacks stay unassigned, the menu is not built, no
            // ReloadPage subscription is made and the connection visuals keep their XAML defaults.
            if (App.SharedConnectedDevice == null)
            {
                return;
            }

            App.SharedConnectedDevice.assignDeviceWriteCallback = assignDeviceWriteCallback;
            App.SharedConnectedDevice.setActiveRealTimePageCallback = setActiveRealTimePageCallback;
            // Serial code may raise alerts off the UI thread, so DisplayAlert is posted to the
            // main thread.
            App.SharedConnectedDevice.displayAlertFromSerialCallback = (title, message, cancel) => MainThread.BeginInvokeOnMainThread(() => DisplayAlert(title, message, cancel));
            App.SharedConnectedDevice.graphWriteDeviceCallback = graphWriteDeviceCallback;
            App.SharedConnectedDevice.threePartWriteDeviceCallback = threePartWriteDeviceCallback;

            BuildMenuCallback();
            // The subscription is keyed by this page, and each reload is marshalled to the main
            // thread.
            MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) => Device.BeginInvokeOnMainThread(BuildMenuCallback));

            // Only the socket for the chosen transport counts: a Bluetooth device with a null
            // btSocket is treated as offline even when wifiSocket is set.
            if ((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) ||
                (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null))
            {
                vm.IconIndicator = "gif_connected.gif";
                vm.DeviceConnectionImage = "icon_pluggedin.png";
                deviceConnectionImage.IsVisible = false;

                StartConnectionThread();
            }
            else //a map opened from a file: no device to poll until one is connected
            {
                vm.OfflineMap = true;
                vm.IconIndicator = "gif_disconnected.gif";
                vm.DeviceConnectionImage = "icon_unplugged.png";
                deviceConnectionImage.IsVisible = true;
            }
        }

        /// <summary>
        /// Starts the polling and command thread unless it is running already
        /// </summary>
        private void StartConnectionThread()
        {
            // A thread that has finished is replaced. The exit flag is cleared first so the new
            // loop does not stop at once, and IsBackground keeps it from holding the process open.
            if (ConnectionThread == null || !ConnectionThread.IsAlive)
            {
                BreakOutOfConnectionLoop = false;
                ConnectionThread = new Thread(ConnectionDoWork) { IsBackground = true };
                ConnectionThread.Start();
            }
        }

        private sealed partial class StartupScope
        {
            internal MainPage page;
            internal string useDeviceSerialNumber;
            internal bool allowReconnectPromt;
            internal Product ProductInfo;
            internal Product newProductInfo;
            internal byte[] deviceIDTableData;

            internal void RunStartupActions()
            {
                // The indicator is only queued, so PerformStartupActions may begin on the calling
                // thread before it shows.
                MainThread.BeginInvokeOnMainThread(() => page.vm.ShowLoadingIndicator = true);
                page.PerformStartupActions(useDeviceSerialNumber, ProductInfo, newProductInfo, deviceIDTableData, allowReconnectPromt);
            }
        }
    }
}
