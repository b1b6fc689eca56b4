/*
 * Runs a timed data-logging session and saves its results as two text files. The start button
 * records the start time, starts a 25 ms timer that refreshes an elapsed-time label, sets the view
 * model's LogRealtimeData flag and gives it an empty LoggedData list. The stop button or the back
 * key records the end time, stops the timer and clears the flag. The stop button then saves at
 * once, while the back key first asks the user whether to save when entries exist. Saving builds a
 * log file from the entries and a map file from the shared connected device's tables.
 */
using System;
using System.Collections.Generic;
using MyApp.Models;
using MyApp.Services;
using System.Threading.Tasks;
using System.Text;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using MyApp.ViewModels;

using System.Timers;

namespace MyApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataLoggerPage : ContentPage
    {
        /// <summary>
        /// Resolved through the DependencyService when the page is created, and used only to write
        /// the two files.
        /// </summary>
        private ILocalFileProvider fileProviderService = DependencyService.Get<ILocalFileProvider>();
        /// <summary>
        /// A System.Timers.Timer raises Elapsed off the UI thread, so the handler has to marshal
        /// label updates to the main thread.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        private DateTime startDate;
        private DateTime endDate;

        public DataLoggerPage(BaseViewModel vm)
        {
            try
            {
                InitializeComponent();
                // Starting with an empty list means the Count check in OnBackButtonPressed never
                // meets a null list, even when no session was started.
                vm.LoggedData = new List<DataLogEntry>();
                timer.Interval = 25;
                timer.Elapsed += OnTimedEvent;
                BindingContext = vm;
            }
            catch (Exception ex)
            {
                // Construction errors are sent to App Center and swallowed, so the page can still
                // open partly set up.
                Crashes.TrackError(ex);
            }
        }

        public void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Shows time since the start button was pressed. For example, 65.25 s renders
                    // as 00:01:05.250; whole days are not shown, so hours wrap after 24.
                    loggingTimerLabel.Text = (DateTime.Now - startDate).ToString(@"hh\:mm\:ss\.fff");
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                endDate = DateTime.Now;
                timer.Stop();
                BaseViewModel vm = (BaseViewModel)BindingContext;

                if (vm.LogRealtimeData && vm.LoggedData.Count > 0)
                {
                    // OnBackButtonPressed cannot await, so the prompt runs in a posted callback
                    // and this method returns before the user answers.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var answer = await DisplayAlert("Close?", "There is data that was logged. Fo you want to save the log data to a file?", "Yes", "No");

                        if (answer == true)
                        {
                            saveLoggedFileData();
                        }

                        // Runs only after the answer. saveLoggedFileData builds its strings before
                        // its first await, so they are complete before the list is replaced.
                        vm.LoggedData = new List<DataLogEntry>();
                    });
                }
                else
                {
                    vm.LoggedData = new List<DataLogEntry>();
                }

                // Cleared straight away, without waiting for the prompt.
                vm.LogRealtimeData = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // Returning false lets the default back navigation go ahead.
            return false;
        }

        public async void saveLoggedFileData()
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
                var currentDate = DateTime.Now;

                // Code page 1252 turns each byte into one character, so the device byte arrays
                // become text inside the tags.
                Encoding asciiEncoding = Encoding.GetEncoding(1252);
                // ToBinary packs the DateTime's Kind and ticks into one long, which
                // DateTime.FromBinary can turn back into the same value.
                string logStr = "<startdate>" + startDate.ToBinary().ToString() + "</startdate>" + Environment.NewLine;
                logStr = logStr + "<enddate>" + endDate.ToBinary().ToString() + "</enddate>" + Environment.NewLine;

                logStr = logStr + "<product>" + asciiEncoding.GetString(Helpers.DeviceHelper.CreateProductByteArray(App.SharedConnectedDevice.ProductDetails)) + "</product>" + Environment.NewLine;
                logStr = logStr + "<entries>" + Environment.NewLine;

                // Each entry becomes one entry block holding its binary-encoded time and its raw
                // data bytes as text.
                foreach (DataLogEntry entry in vm.LoggedData)
                {
                    logStr = logStr + "<entry>" + Environment.NewLine;
                    logStr = logStr + "<date>" + entry.LogDate.ToBinary().ToString() + "</date>" + Environment.NewLine;
                    logStr = logStr + "<data>" + asciiEncoding.GetString(entry.Data) + "</data>" + Environment.NewLine;
                    logStr = logStr + "</entry>" + Environment.NewLine;
                }

                logStr = logStr + "</entries>";

                string mapStr = "<product>" + asciiEncoding.GetString(Helpers.DeviceHelper.CreateProductByteArray(App.SharedConnectedDevice.ProductDetails)) + "</product>" + Environment.NewLine;
                mapStr = mapStr + "<setup>" + asciiEncoding.GetString(Helpers.DeviceHelper.CreateSetupTableByteArray(App.SharedConnectedDevice.SetupTableData, true)) + "</setup>" + Environment.NewLine;

                // A null or empty limit table still writes an empty limits element, so the map
                // file always has the same set of elements.
                if (App.SharedConnectedDevice.LimitTableByteArray != null && App.SharedConnectedDevice.LimitTableByteArray.Length > 0)
                {
                    mapStr = mapStr + "<limits>" + asciiEncoding.GetString(App.SharedConnectedDevice.LimitTableByteArray) + "</limits>" + Environment.NewLine;
                }
                else
                {
                    mapStr = mapStr + "<limits></limits>" + Environment.NewLine;
                }

                mapStr = mapStr + "<application>Android</application>" + Environment.NewLine;
                mapStr = mapStr + "<version>V3.6</version>" + Environment.NewLine;
                mapStr = mapStr + "<datetime>" + currentDate.ToString("yyyyMMddHHssmm") + "</datetime>";

                // Joins the four serial parts from 3 down to 0, each zero-padded to three digits.
                // Parts 1, 23, 456 and 7 give "001023456007". Values over 999 are not cut.
                string serial = App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber3.ToString().PadLeft(3, '0') + App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber2.ToString().PadLeft(3, '0') + App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber1.ToString().PadLeft(3, '0') + App.SharedConnectedDevice.ProductDetails.DeviceSerialNumber0.ToString().PadLeft(3, '0');
                // Both names share the serial and a minute-resolution timestamp, so two saves in
                // the same minute give the same names.
                string logFileName = serial + "_" + currentDate.ToString("yyMMddHHmm") + ".ezeculog";
                string mapFileName = serial + "_" + currentDate.ToString("yyMMddHHmm") + ".ezecu";

                if (!await CheckPermission())
                {
                    await Application.Current.MainPage.DisplayAlert("Save Log Data", "You didn't give permission. If you wish to give permission, please agree to the permission", "OK");
                }

                // The map file is written first, and the log file only if that succeeds. Either
                // failure shows the same error alert.
                if (fileProviderService.SaveTextFile(mapStr, mapFileName))
                {
                    if (fileProviderService.SaveTextFile(logStr, logFileName))
                    {
                        await DisplayAlert("Success", "Your log file was created successfully in the downloads folder." + Environment.NewLine + Environment.NewLine + "Please open the following map file (" + mapFileName + ") followed by the log file (" + logFileName + ") in AltaRen ECU 1.0 to analyse your data.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Error", "Your log file was not created successfully!", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Your log file was not created successfully!", "OK");
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or saving is reported to App Center, and the user
                // is asked to try again.
                Crashes.TrackError(ex);
                await DisplayAlert("Alert", "An error occured saving the log and map file. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Returns true at once if write-storage access is already granted. Otherwise it may show a
        /// rationale, then requests access and returns whether it was granted.
        /// </summary>
        async Task<bool> CheckPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status == PermissionStatus.Granted)
                return true;

            if (Permissions.ShouldShowRationale<Permissions.StorageWrite>())
                await Application.Current.MainPage.DisplayAlert("Save File", "Without this permission, we can't save the file", "OK");

            var result = await Permissions.RequestAsync<Permissions.StorageWrite>();
            if (result == PermissionStatus.Granted)
                return true;

            return false;
        }

        /// <summary>
        /// Swaps the visible controls so that only the stop button and the animation show while
        /// logging.
        /// </summary>
        private void startLogButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                loggingGifImage.IsVisible = true;
                stopLogButton.IsVisible = true;
                startLogButton.IsVisible = false;

                startDate = DateTime.Now;
                timer.Start();
                BaseViewModel vm = (BaseViewModel)BindingContext;
                vm.LogRealtimeData = true;
                // Each session starts with an empty list, so entries from an earlier session are
                // never saved with it.
                vm.LoggedData = new List<DataLogEntry>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                DisplayAlert("Alert", "An error occured. Please try again!", "OK");
            }
        }

        private void stopLogButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                endDate = DateTime.Now;
                // The end time is taken before saving, so the file's enddate marks when the stop
                // button was pressed.
                timer.Stop();

                BaseViewModel vm = (BaseViewModel)BindingContext;
                vm.LogRealtimeData = false;

                // Not awaited. The method runs up to its first await, the permission check, before
                // returning, so its strings already hold every entry when the list is replaced
                // below.
                saveLoggedFileData();

                loggingGifImage.IsVisible = false;
                stopLogButton.IsVisible = false;
                startLogButton.IsVisible = true;

                vm.LoggedData = new List<DataLogEntry>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                DisplayAlert("Alert", "An error occured. Please try again!", "OK");
            }
        }
    }
}
