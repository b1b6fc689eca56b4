/*
 * Handles the main page's taps and connection actions. Each sensor tap records a page name through
 * setActiveRealTimePageCallback and then pushes a sensor page. Every sensor page receives the same
 * flash-write and three-part-write callbacks, the shared view model and BuildMenuCallback. Saving
 * builds a tagged text document from the connected device's product, setup and limit data, asks
 * for storage-write permission, and hands the text to fileProviderService. Exit and offline mode
 * both set forceAutoThreadExit and hide the loading indicator. Exceptions go to
 * Crashes.TrackError, and failed navigation also shows an alert.
 */
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.Views.Sensors;
using System;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyApp.Views {

   public partial class MainPage : ContentPage {

      /// <summary>
      /// The page name is recorded before the awaited push, so it is already set when the new page
      /// is shown. Every sensor handler below follows the same pattern. Because the handler is
      /// async void, an exception cannot reach the caller, so the local catch is where a navigation
      /// failure gets reported and the user is told to retry.
      /// </summary>
      private async void cam1_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("Cam1SensorPage");
            await Navigation.PushAsync(new Sensors.Cam1SensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void camHome_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("CamHomeSensorPage");
            await Navigation.PushAsync(new Sensors.CamHomeSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void crankTDC_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("CrankTDCSensorPage");
            await Navigation.PushAsync(new Sensors.CrankTDCSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void fuelPressure_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("FuelPressureSensorPage");
            await Navigation.PushAsync(new Sensors.FuelPressureSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void pot_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("POTSensorPage");
            await Navigation.PushAsync(new Sensors.POTSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void lambda_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("LambdaSensorPage");
            await Navigation.PushAsync(new Sensors.LambdaSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void battery_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("BatterySensorPage");
            await Navigation.PushAsync(new Sensors.BatterySensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void air_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("AirSensorPage");
            await Navigation.PushAsync(new Sensors.AirSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void water_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("WaterSensorPage");
            await Navigation.PushAsync(new Sensors.WaterSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void altitude_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("AltitudeSensorPage");
            await Navigation.PushAsync(new Sensors.AltitudeSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }
      /// <summary>
      /// Unlike the other sensor handlers, this one keeps the new page in the tpsSensorPage field,
      /// so other MainPage code can reach that instance. Each tap builds a fresh page and replaces
      /// the stored reference.
      /// </summary>
      private async void tps_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("TPSSensorPage");
            tpsSensorPage = new TPSSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback);
            await Navigation.PushAsync(tpsSensorPage);
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      private async void map_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("MapSensorPage");
            await Navigation.PushAsync(new Sensors.MapSensorPage(flashWriteDeviceCallback, threePartWriteDeviceCallback, vm, BuildMenuCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }



      /// <summary>
      /// saveFile is async void, so this call returns at its first await. This catch therefore only
      /// sees exceptions thrown before that point. Later failures are caught inside saveFile
      /// itself.
      /// </summary>
      private void saveFile_Tapped(object sender, EventArgs e) {
         try {
            saveFile();
         } catch (Exception ex)
         { Crashes.TrackError(ex); }
      }

      public async void saveFile() {
         try {
            // The prompt returns null when the user cancels. The check below skips the save for
            // both null and an empty name.
            string name = await DisplayPromptAsync("Save", "Please enter a file name", "Save", "Cancel");
            if (name != null && name != "") {
               DateTime currentDate = DateTime.Now;
               // Code page 1252 is single-byte, so each byte of the device arrays becomes exactly
               // one character in the saved text.
               Encoding encoding = Encoding.GetEncoding(1252);
               // Each section is written as an opening tag, the encoded content, a closing tag and
               // a newline. Product comes first, then setup, limits, application, version and
               // datetime.
               string mapStr = "<product>" + encoding.GetString(DeviceHelper.CreateProductByteArray(App.SharedConnectedDevice.ProductDetails)) + "</product>" + Environment.NewLine;

               // The setup bytes are built from SetupTableData, with true passed as the second
               // argument to CreateSetupTableByteArray.
               mapStr += "<setup>" + encoding.GetString(DeviceHelper.CreateSetupTableByteArray(App.SharedConnectedDevice.SetupTableData, true)) + "</setup>" + Environment.NewLine;

               // A null or zero-length limit array produces an empty limits tag pair, so the
               // limits element is present in every saved file.
               if (App.SharedConnectedDevice.LimitTableByteArray != null && App.SharedConnectedDevice.LimitTableByteArray.Length != 0) {
                  mapStr += "<limits>" + encoding.GetString(App.SharedConnectedDevice.LimitTableByteArray) + "</limits>" + Environment.NewLine;
               } else {
                  mapStr += "<limits></limits>" + Environment.NewLine;
               }

               mapStr += "<application>Android</application>" + Environment.NewLine;
               mapStr += "<version>V1.0</version>" + Environment.NewLine;
               // The timestamp line is the last one and has no trailing newline. Its fields follow
               // the literal format string exactly as written.
               mapStr += "<datetime>" + currentDate.ToString("yyyyMMddHHssmm") + "</datetime>";

               // The extension is appended to the name as typed, so an entry of tune becomes
               // tune.ezecu.
               string mapFileName = name + ".ezecu";
               // The permission result only decides whether the alert below is shown. SaveTextFile
               // runs next in both cases.
               bool hasFilePermission = await CheckPermission();
               if (!hasFilePermission) {
                  await Application.Current.MainPage.DisplayAlert("Save Map Data", "You didn't give permission. If you wish to give permission, please agree to the permission", "OK");
               }
               // SaveTextFile reports success as a bool, and that value selects between the
               // success alert and the error alert.
               bool savedFile = fileProviderService.SaveTextFile(mapStr, mapFileName);

               if (savedFile) {
                  await Application.Current.MainPage.DisplayAlert("Success", "Your map file was saved successfully", "OK");
               } else {
                  await Application.Current.MainPage.DisplayAlert("Error", "Your map file was not saved!", "OK");
               }
            }
         } catch (Exception ex)
         { Crashes.TrackError(ex); }
      }


      /// <summary>
      /// CheckPermission returns true at once if storage-write access is already granted. Otherwise
      /// it may show a rationale alert, then requests the permission. It returns true only if that
      /// request comes back Granted, and false for any other status.
      /// </summary>
      private async System.Threading.Tasks.Task<bool> CheckPermission() {
         var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
         if (writeStatus == PermissionStatus.Granted)
            return true;

         // ShouldShowRationale decides whether the explanatory alert appears before the system
         // request. The request follows whether or not the alert was shown.
         if (Permissions.ShouldShowRationale<Permissions.StorageWrite>()) {
            await Application.Current.MainPage.DisplayAlert("Save file", "Without this permission, we can't save the file", "OK");
         }

         writeStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
         if (writeStatus == PermissionStatus.Granted) {
            return true;
         }

         return false;
      }

      /// <summary>
      /// The settings page receives exitCallback and offlineModeCallback, so it can trigger the
      /// same exit and offline paths as the buttons on this page.
      /// </summary>
      public async void settings_Tapped(object sender, EventArgs e) {
         try {
            setActiveRealTimePageCallback("SettingsPage");
            await Navigation.PushAsync(new SettingsPage(vm, exitCallback, offlineModeCallback));
         } catch (Exception ex)
         { Crashes.TrackError(ex); await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK"); }
      }

      /// <summary>
      /// The button delegates to the public callback, so pressing it runs the same code as calling
      /// exitCallback from the settings page.
      /// </summary>
      void ExitThread_Clicked(object sender, EventArgs e) {
         exitCallback();
      }

      public void exitCallback() {
         try {
            // The flag is set and the loading indicator is hidden before PerformExit(true) runs.
            // Any failure along the way is only logged, with no alert.
            forceAutoThreadExit = true;
            vm.ShowLoadingIndicator = false;
            PerformExit(true);
         } catch (Exception ex)
         { 
            Crashes.TrackError(ex);
         }
      }


      /// <summary>
      /// The button delegates to the public callback, so the same offline path runs from here and
      /// from the settings page.
      /// </summary>
      void OfflineMode_Clicked(object sender, EventArgs e) {
         offlineModeCallback();
      }

      public void offlineModeCallback() {
         try {
            forceAutoThreadExit = true;
            vm.ShowLoadingIndicator = false;
            // Only one socket is closed, chosen by IsBluetooth. A Bluetooth device closes btSocket
            // if it is connected; any other device closes wifiSocket if it is connected. A socket
            // that is not connected is left unclosed.
            if (App.SharedConnectedDevice != null && App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null && App.SharedConnectedDevice.btSocket.IsConnected) {
               App.SharedConnectedDevice.btSocket.Close();
            } else if (App.SharedConnectedDevice != null && !App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null && App.SharedConnectedDevice.wifiSocket.Connected) {
               App.SharedConnectedDevice.wifiSocket.Close();
            }
            // Both socket references are cleared whichever transport was in use, so neither socket
            // object stays on the shared device after going offline.
            App.SharedConnectedDevice.wifiSocket = null;
            App.SharedConnectedDevice.btSocket = null;
            // The connection image is made visible again once the sockets have been dropped.
            deviceConnectionImage.IsVisible = true;
         }catch(Exception ex) { Crashes.TrackError(ex); }
      }
   }
}
