/*
 * Drives the menu that moves map data between the phone and the connected device, plus the prompt
 * shown when a connection is lost. The choice made in ShowUploadDownloadConfirm leads to one of
 * three paths. A download resets the command list and calls flashWriteDevice. An upload reads the
 * ID, setup and limit tables in that order and stores them on App.SharedConnectedDevice. A clone
 * sends three password commands and then writes the setup table back. All paths share
 * PauseDeviceConnectionThread, the commands list, the view model's loading indicator and the
 * shared device's sockets, and they marshal UI changes through MainThread.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using MyApp.Helpers;
using MyApp.Models;
using MyApp.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shows the action sheet and dispatches on the exact button text, so each label in the
        /// arrays must match its comparison below. "Clone Device" is offered only when allowClone
        /// is true. Exceptions are caught inside the method, since an async void method has no task
        /// a caller could observe.
        /// </summary>
        public async void ShowUploadDownloadConfirm(bool read250, bool mapChanged, bool allowClone)
        {
            // The pause flag is set before the 250 ms blocking sleep. In this file, only the end
            // of PerformUploadToPC sets it back to false.
            PauseDeviceConnectionThread = true;
            Thread.Sleep(250);

            try
            {
                string action = "";

                if (allowClone)
                {
                    action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("What action do you want to perform?", "Cancel", null, new string[] { "Download To Device", "Upload to Phone", "Clone Device" });
                }
                else
                {
                    action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("What action do you want to perform?", "Cancel", null, new string[] { "Download To Device", "Upload to Phone" });
                }

                // A null or blank answer does not take the Cancel branch: the connection stays
                // open and only the indicator and the connection image are restored.
                if (action != null && action.Trim() != "")
                {
                    if (action == "Download To Device")
                    {
                        PerformDownloadToDevice();
                    }
                    else if (action == "Upload to Phone")
                    {
                        PerformUploadToPC(read250);
                    }
                    else if (action == "Clone Device")
                    {
                        // DisplayAlert returns true for "Clone". Choosing "Cancel" calls this
                        // method again with the same arguments, so the user is back at the action
                        // sheet.
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("WARNING: Device Clone", "The Clone Feature setting you are about use will alter the Input or Output positions of your connections of the ECU.  This may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software.", "Clone", "Cancel"))
                        {
                            PerformCloneMap(read250);
                        }
                        else
                        {
                            ShowUploadDownloadConfirm(read250, mapChanged, allowClone);
                        }
                    }
                    else if (action == "Cancel")
                    {
                        // The Bluetooth socket is closed only if it exists and reports
                        // IsConnected. The UI update is posted to the main thread.
                        if (App.SharedConnectedDevice != null && App.SharedConnectedDevice.btSocket != null)
                        {
                            if (App.SharedConnectedDevice.btSocket.IsConnected)
                            {
                                App.SharedConnectedDevice.btSocket.Close();
                            }
                        }

                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            vm.ShowLoadingIndicator = false;
                            deviceConnectionImage.IsVisible = true;
                        });

                        // Both sockets are cleared on the shared device after closing. The
                        // null-conditional call skips the close when there is no Wi-Fi socket.
                        App.SharedConnectedDevice.btSocket = null;
                        App.SharedConnectedDevice.wifiSocket?.Close();
                        App.SharedConnectedDevice.wifiSocket = null;
                    }
                }
                else
                {
                    vm.ShowLoadingIndicator = false;
                    deviceConnectionImage.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                // The exception is reported to App Center before the generic alert is awaited.
                Crashes.TrackError(e);

                await DisplayAlert("Error", "An error occured performing the operation!", "Ok");

                return;
            }
        }

        /// <summary>
        /// Starts a fresh command list and hands the write to flashWriteDevice(true). Only
        /// exceptions thrown synchronously by that call are caught here. The alert is not awaited,
        /// and the method does not clear PauseDeviceConnectionThread.
        /// </summary>
        public void PerformDownloadToDevice()
        {
            try
            {
                commands = new List<DeviceCommand>();

                flashWriteDevice(true);
            }
            catch (Exception e)
            {

                Crashes.TrackError(e);

                DisplayAlert("Alert", "An error occured performing the download to device action!", "Ok");

                return;
            }
        }

        /// <summary>
        /// Reads three tables in a fixed order. Each step runs only if the one before it returned
        /// usable data. The first failure shows a "Reload Error" alert naming that table, and no
        /// later table is read. The reads run on a thread-pool thread via Task.Run, so every change
        /// to the loading message is posted back to the main thread.
        /// </summary>
        public async void PerformUploadToPC(bool read250)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    vm.ShowLoadingIndicator = true;
                    vm.LoadingIndicatorMessage = "Uploading to PC...";
                });

                await Task.Run(() =>
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        vm.LoadingIndicatorMessage = "Reading ID table data...";
                    });

                    // The ID table is accepted when it is non-null and non-empty, and it is parsed
                    // into ProductDetails before the setup table is requested.
                    byte[] device_id_table = btService.ReadProductTable(App.SharedConnectedDevice);

                    if (device_id_table != null && device_id_table.Length != 0)
                    {
                        App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(device_id_table);

                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            vm.LoadingIndicatorMessage = "Reading setup table data...";
                        });

                        byte[] setupTableBytes = btService.ReadSetupDataTable(App.SharedConnectedDevice);


                        // Unlike the ID and limit tables, the setup table must be exactly
                        // DeviceHelper.SetupTableLength bytes long. A read that is one byte short
                        // or long fails with the setup-table error.
                        if (setupTableBytes != null && setupTableBytes.Length == DeviceHelper.SetupTableLength)
                        {
                            App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableBytes);

                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                vm.LoadingIndicatorMessage = "Reading limit table data...";
                            });

                            byte[] limitTableBytes = btService.ReadLimitTable(App.SharedConnectedDevice);


                            if (limitTableBytes != null && limitTableBytes.Length != 0)
                            {
                                // Both the parsed limit data and the raw byte array are kept on
                                // the shared device.
                                App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableBytes);
                                App.SharedConnectedDevice.LimitTableByteArray = limitTableBytes;

                                vm.IconIndicator = "gif_connected.gif";
                                vm.DeviceConnectionImage = "icon_pluggedin.png";
                                deviceConnectionImage.IsVisible = false;

                                // Runs only after all three tables are stored, so the check sees
                                // the values just read.
                                PerformCheckLimits();

                                // When read250 is false, this warning is shown in addition to the
                                // success alert that follows.
                                if (read250 == false)
                                {
                                    DisplayAlert("Map Data Integrity", "The ECU was connected to software before and the map was not saved to Flash. This means that the Map data that is now displayed may not be the same as the Map data that is saved in the Flash memory of the ECU. You may continue as is or you need to cycle the power on the ECU and restart the software.", "Ok");
                                }

                                // Broadcasts "ReloadPage" with this page as the sender and a null
                                // payload.
                                MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Success", "Device data uploaded to PC successfully!", "OK");
                                });
                            }
                            else
                            {
                                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Reload Error", "The device limit table could not be read.", "Ok");
                                });
                            }
                        }
                        else
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Reload Error", "The device setup table could not be read.", "Ok");
                            });
                        }
                    }
                    else
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Reload Error", "The device ID table could not be read.", "Ok");
                        });
                    }
                });
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the Task.Run body reach this catch through the await.
                Crashes.TrackError(e);
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Alert", "An error occured performing the upload to pc!", "Ok");
                });
            }

            // The cleanup runs after both success and failure. It resets the command list, hides
            // the indicator, clears OfflineMap, lifts the connection pause and then blocks for 250
            // ms.
            commands = new List<DeviceCommand>();

            vm.ShowLoadingIndicator = false;
            vm.OfflineMap = false;
            PauseDeviceConnectionThread = false;

            Thread.Sleep(250);
        }

        /// <summary>
        /// The clone runs as a chain of serial writes. Each write is checked before the next is
        /// sent. A failed step shows an alert tagged A, B or C (untagged for the final setup-table
        /// write) and reopens the action sheet with clone allowed and mapChanged false. An
        /// exception also reopens the sheet, after its alert is awaited.
        /// </summary>
        public async void PerformCloneMap(bool read250)
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    vm.ShowLoadingIndicator = true;
                    vm.LoadingIndicatorMessage = "Performing clone map...";
                });

                await Task.Run(() =>
                {
                    byte[] password = new byte[] { 0x00, 0x00, 0x00 };

                    // The password is stored on SetupTableData first, so the setup table built
                    // later from the same object carries it.
                    App.SharedConnectedDevice.SetupTableData.MapPassword = password;

                    // Each of the three commands carries one byte of the password, taken in order
                    // from index 0 to 2.
                    byte[] sendBytes1 = new byte[] { 0xe6, 0xEC, password[0] };
                    DeviceCommand dc1 = new DeviceCommand(DeviceCommandType.ThreePart, sendBytes1);

                    // A reply counts as success only if it is non-null, non-empty, and its first
                    // byte equals the first byte sent. For example, sendBytes1[0] is 0xe6, so
                    // responseBytes1[0] must also be 0xe6. A 100 ms value is passed to each
                    // command write.
                    byte[] responseBytes1 = btService.WriteToSerial(dc1.CommandData, App.SharedConnectedDevice, 100);


                    if (responseBytes1 != null && responseBytes1.Length != 0 && responseBytes1[0] == sendBytes1[0])
                    {
                        byte[] sendBytes2 = new byte[] { 0xe6, 0xED, password[1] };
                        DeviceCommand dc2 = new DeviceCommand(DeviceCommandType.ThreePart, sendBytes2);

                        byte[] responseBytes2 = btService.WriteToSerial(dc2.CommandData, App.SharedConnectedDevice, 100);

                        if (responseBytes2 != null && responseBytes2.Length != 0 && responseBytes2[0] == sendBytes2[0])
                        {
                            byte[] sendBytes3 = new byte[] { 0xe6, 0xEE, password[2] };
                            DeviceCommand dc3 = new DeviceCommand(DeviceCommandType.ThreePart, sendBytes3);

                            byte[] responseBytes3 = btService.WriteToSerial(dc3.CommandData, App.SharedConnectedDevice, 100);

                            if (responseBytes3 != null && responseBytes3.Length != 0 && responseBytes3[0] == sendBytes3[0])
                            {
                                // Set before the setup table is written. This method does not
                                // reset it on any path.
                                IgnoreDeviceRestart = true;

                                byte[] clear_password = new byte[] { 0x00, 0x00, 0x00 };

                                App.SharedConnectedDevice.SetupTableData.MapPassword = clear_password;

                                // The whole setup table is rebuilt from SetupTableData with the
                                // flag false and sent with a 1500 ms value instead of 100. The
                                // same rule applies: its first echoed byte must match
                                // setupTableBytes[0].
                                byte[] setupTableBytes = DeviceHelper.CreateSetupTableByteArray(App.SharedConnectedDevice.SetupTableData, false);

                                byte[] responseBytes = btService.WriteToSerial(setupTableBytes, App.SharedConnectedDevice, 1500);

                                if (responseBytes != null && responseBytes.Length != 0 && responseBytes[0] == setupTableBytes[0])
                                {
                                    vm.IconIndicator = "gif_connected.gif";
                                    vm.DeviceConnectionImage = "icon_pluggedin.png";
                                    deviceConnectionImage.IsVisible = false;

                                    // After a successful write, the device connection icons are
                                    // updated and ReloadDevice(true) runs before the success alert
                                    // is posted.
                                    ReloadDevice(true);

                                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert("Success", "Clone map was successful.", "OK");
                                    });
                                }
                                else
                                {
                                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert("Error", "Clone map was not successful. Please try again!", "OK");

                                        // The retry menu is opened from inside the main-thread
                                        // callback, right after the alert call, which is not
                                        // awaited.
                                        ShowUploadDownloadConfirm(read250, false, true);
                                    });
                                }
                            }
                            else
                            {
                                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Error", "Clone map was not successful (Code C). Please try again!", "OK");

                                    ShowUploadDownloadConfirm(read250, false, true);
                                });
                            }
                        }
                        else
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Error", "Clone map was not successful (Code B). Please try again!", "OK");

                                ShowUploadDownloadConfirm(read250, false, true);
                            });
                        }
                    }
                    else
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", "Clone map was not successful (Code A). Please try again!", "OK");

                            ShowUploadDownloadConfirm(read250, false, true);
                        });
                    }
                });
            }
            catch (Exception e)
            {

                Crashes.TrackError(e);
                await DisplayAlert("Alert", "An error occured performing clone map!", "Ok");

                ShowUploadDownloadConfirm(read250, false, true);
            }

            // The cleanup runs after both outcomes. Unlike the upload, it leaves
            // PauseDeviceConnectionThread as it was set when the menu was shown.
            commands = new List<DeviceCommand>();

            vm.OfflineMap = false;
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                vm.ShowLoadingIndicator = false;
            });

        }

        /// <summary>
        /// The image is disabled while the handler runs, which blocks repeat taps. The handler then
        /// pauses the thread, starts the connection thread and makes a prompted reconnect attempt.
        /// The image is enabled again once PerformAttemptReconnect returns.
        /// </summary>
        private void connect_Tapped(object sender, EventArgs e)
        {
            deviceConnectionImage.IsEnabled = false;

            PauseDeviceConnectionThread = true;
            StartConnectionThread();
            PerformAttemptReconnect(false, false);

            deviceConnectionImage.IsEnabled = true;
        }

        /// <summary>
        /// With forceAuto set, no prompt is shown. If forceAutoThreadExit is false, a reconnect is
        /// attempted at once. If it is true, the flag is reset and nothing else happens, so each
        /// time the flag is set it skips exactly one forced attempt.
        /// </summary>
        public async void ReconnectDevice(bool hasAttempted, bool forceAuto)
        {
            try
            {
                if (forceAuto == true)
                {
                    if (forceAutoThreadExit == false)
                    {
                        PerformAttemptReconnect(true, forceAuto);
                        return;
                    }
                    else
                    {
                        forceAutoThreadExit = false;
                        return;
                    }
                }

                string action = "";

                // hasAttempted only changes the sheet's wording and the retry label. No cancel
                // button is passed, so the sheet offers three choices.
                if (hasAttempted)
                {
                    action = await DisplayActionSheet("Connection could not be made to a device. Please select an option?", null, null, new string[] { "Retry Reconnect", "Offline Mode", "Exit" });
                }
                else
                {
                    action = await DisplayActionSheet("What action do you want to perform?", null, null, new string[] { "Reconnect", "Offline Mode", "Exit" });
                }

                if (action != null && action.Trim() != "")
                {
                    // Both reconnect labels lead to the same call, which passes the forceAuto
                    // value received, false on this path.
                    if (action == "Reconnect" || action == "Retry Reconnect")
                    {
                        PerformAttemptReconnect(true, forceAuto);
                    }
                    else if (action == "Offline Mode")
                    {
                        // The socket closed is the one that matches IsBluetooth, and only if it is
                        // still connected. Both socket fields are then cleared, and the connection
                        // image is shown so the user can tap it to reconnect later.
                        if (App.SharedConnectedDevice != null && App.SharedConnectedDevice.IsBluetooth == true && App.SharedConnectedDevice.btSocket != null)
                        {
                            if (App.SharedConnectedDevice.btSocket.IsConnected)
                            {
                                App.SharedConnectedDevice.btSocket.Close();
                            }
                        }
                        else if (App.SharedConnectedDevice != null && App.SharedConnectedDevice.IsBluetooth == false && App.SharedConnectedDevice.wifiSocket != null)
                        {
                            if (App.SharedConnectedDevice.wifiSocket.Connected)
                            {
                                App.SharedConnectedDevice.wifiSocket.Close();
                            }
                        }

                        App.SharedConnectedDevice.wifiSocket = null;
                        App.SharedConnectedDevice.btSocket = null;

                        deviceConnectionImage.IsVisible = true;
                    }
                    else if (action == "Exit")
                    {
                        // Exit hands off to PerformExit(true). Any exception from that call is
                        // reported and shown by the catch below.
                        PerformExit(true);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await DisplayAlert("Error", "An error occured performing the operation!", "Ok");

                return;
            }
        }
    }
}
