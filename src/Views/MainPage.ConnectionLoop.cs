using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.Models;
using MyApp.Services;
using MyApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {

        #region OnSize handling

        /// <summary>
        /// Layout work runs only when the size actually changes. The platform can allocate the same
        /// size several times, and those repeat calls are skipped. Any exception is reported and
        /// swallowed, so a layout fault never takes the page down.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height); //must be called

                // Compares against the last size handled, so a rotation causes one layout update
                // and a repeated allocation causes none.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;

                    this.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion Foundation

        #region Button press handlers
   
        private void UpdateLayout()
        {

        }

        /// <summary>
        /// The page opens only with a live socket for the current transport. When IsBluetooth is
        /// set only btSocket counts, otherwise only wifiSocket, so a leftover socket of the other
        /// kind never lets the dashboard open.
        /// </summary>
        async void dashboard_Tapped(object sender, EventArgs e)
        {
            try
            {
                if ((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) || (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null)) 
                {                   
                    // The active page is set before the push, so data arriving as the page appears
                    // is already meant for it.
                    setActiveRealTimePageCallback("DashboardPage"); //communicate to bg serial thread which page is active so it only calls method for current page
                    await Navigation.PushAsync(new DashboardPage(vm, exitCallback, offlineModeCallback));
                }
                else
                {
                    await DisplayAlert("No Device", "No device is connected. Please connect to a device and try again!", "Ok");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        /// <summary>
        /// Device information opens even with no device connected, unlike the dashboard, data
        /// logger and errors pages. It is handed the flash-write and callback-clearing methods so
        /// it can call back into this page.
        /// </summary>
        async void deviceInformation_Tapped(object sender, EventArgs e)
        {
            try
            {             
                await Navigation.PushAsync(new DeviceInformationPage(flashWriteDeviceCallback, vm, assignDeviceWriteCallback)); 
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        void exit_Tapped(object sender, EventArgs e)
        {
            try
            {
                PerformExit(false);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        async void datalogger_Tapped(object sender, EventArgs e)
        {
            try
            {
                if((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) || (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null))
                {
                    setActiveRealTimePageCallback("DataLoggerPage"); //communicate to bg serial thread which page is active so it only calls method for current page
                    await Navigation.PushAsync(new DataLoggerPage(vm));
                }
                else
                {
                    await DisplayAlert("No Device", "No device is connected. Please connect to a device and try again!", "Ok");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }
        
        void errors_Tapped(object sender, EventArgs e)
        {
            try
            {
                if ((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) || (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null))
                {
                    setActiveRealTimePageCallback("ErrorsPage"); //communicate to bg serial thread which page is active so it only calls method for current page
                   Navigation.PushAsync(new ErrorsPage(flashWriteDeviceCallback, vm));
                }
                else
                {
                     DisplayAlert("No Device", "No device is connected. Please connect to a device and try again!", "Ok");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                DisplayAlert("Navigation", "An error occured during the navigation button press. Please try again!", "OK");
            }
        }

        #endregion

        #region Background tasks

        private readonly object commandsLock = new object();

        /// <summary>
        /// clears link to each page so maindevice doesn't keep trying to update to UI controls that are none to longer on the device
        /// </summary>
        public async void assignDeviceWriteCallback() //not reentrant
        {           
            // The pause is raised first and then the thread sleeps 200 ms. The connection loop
            // reads the flag only at the top of each pass, so a read already under way gets time
            // to finish. The sleep blocks whichever thread called this method.
            vm.ShowLoadingIndicator = true;
            PauseDeviceConnectionThread = true;
            Thread.Sleep(200);

            await Task.Run(() =>
            {
                App.SharedConnectedDevice.assignDeviceWriteCallback = null;
                App.SharedConnectedDevice.setActiveRealTimePageCallback = null;
                App.SharedConnectedDevice.displayAlertFromSerialCallback = null;
                App.SharedConnectedDevice.graphWriteDeviceCallback = null;
                App.SharedConnectedDevice.updateDataLoggerGraphCallback = null;
                App.SharedConnectedDevice.removeDataLoggerGraphPointsCallback = null;
                App.SharedConnectedDevice.threePartWriteDeviceCallback = null;
            });

            // The loop resumes only after every device callback has been set to null.
            PauseDeviceConnectionThread = false;
        }

        public void flashWriteDeviceCallback()
        {
            try
            {
                flashWriteDevice(false);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// An offline map or isDownloadToDevice sends the whole setup table built from
        /// SetupTableData, with a 1500 ms timeout. Otherwise a single byte asks the device to save
        /// what it holds, with a 500 ms timeout. In both cases the reply must echo the request's
        /// first byte.
        /// </summary>
        public async void flashWriteDevice(bool isDownloadToDevice)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    vm.ShowOptionsButtons = false;
                    vm.LoadingIndicatorMessage = "Saving to device...";
                    vm.ShowLoadingIndicator = true;                    
                });

                //pause ECU serial coms until write is done
                PauseDeviceConnectionThread = true;
                // The loop checks the pause flag only between passes. The 250 ms sleep lets a poll
                // already in progress finish before this method writes on the same socket.
                Thread.Sleep(250);

                if (  (App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) || 
                    (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null))
                {
                    await Task.Run(() =>
                    {
                        //write changes to ecu and save in flash
                        if (vm.OfflineMap || isDownloadToDevice)
                        {  
                            byte[] byteBlock = DeviceHelper.CreateSetupTableByteArray(App.SharedConnectedDevice.SetupTableData, false);
                            byte[] res = btService.WriteToSerial(byteBlock, App.SharedConnectedDevice, 1500);

                            if (res != null && res.Length > 0 && res[0] == byteBlock[0])  //check response byte 0 == request byte[0]
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    vm.IconIndicator = "gif_connected.gif";
                                    vm.DeviceConnectionImage = "icon_pluggedin.png";
                                    deviceConnectionImage.IsVisible = false;
                                });

                                ChangesDetectedToBeCommittedToRAM = false;
                                // After a full table write the map lives on the device, so the
                                // offline flag is cleared before reloading.
                                vm.OfflineMap = false; //the map is on the device now
                                ReloadDevice(true);
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Error", "Flash write was not successful. Please try again!", "OK");
                                });
                            }                            
                        }
                        else //ENDS IF OFFLINE MAP
                        {  
                            // This is a one-byte request. Success is judged only by the device
                            // echoing that same byte in position 0.
                            byte[] byteBlock = new byte[1] { (byte)'\xf7' };
                            byte[] res = btService.WriteToSerial(byteBlock, App.SharedConnectedDevice, 500);

                            if (res != null && res.Length > 0 && res[0] == byteBlock[0])  //check response byte 0 == request byte[0]
                            {
                                ChangesDetectedToBeCommittedToRAM = false;
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    vm.IconIndicator = "gif_connected.gif";
                                    vm.DeviceConnectionImage = "icon_pluggedin.png";
                                    deviceConnectionImage.IsVisible = false;
                                });

                                // Commands queued before the save are dropped because the save
                                // already covers them.
                                lock (commandsLock)
                                {
                                    commands.Clear(); //if just changes were committed to flash don't need to write them again via commands             
                                }
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Error", "Flash write was not successful. Please try again!", "OK");
                                });
                            }
                        }  //ENDS ELSE NOT OFFLINE MAP

                        // The pause is lifted inside the task, so the loop stays paused for the
                        // whole write and reply wait, whether the write succeeded or failed.
                        PauseDeviceConnectionThread = false;
                        Thread.Sleep(250);
                    }); //ENDS RUN

                }
                else //ends if btSocket != null
                {
                    await DisplayAlert("Flashwrite", "No device is connected. Please connect a device and try again", "OK");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // A caught exception also lifts the pause, so a failed flash write does not leave
                // polling stopped.
                PauseDeviceConnectionThread = false;
            }

            // The loading indicator is hidden on every path, including the not-connected alert and
            // a caught exception.
            vm.ShowLoadingIndicator = false;
        }

        /// <summary>
        /// Queues one setting change as three bytes: two that name the setting and one value. While
        /// disconnected, nothing is queued and only the pending flag is raised. While connected,
        /// any queued command with the same first two bytes is replaced, so rapid edits of one
        /// setting send only the last value.
        /// </summary>
        public void threePartWriteDeviceCallback(byte byte1, byte byte2, byte valueByte)
        {
            try
            {
                // Compared first so the view-model property is assigned only when the icon really
                // changes.
                if (vm.IconIndicator != "gif_pending.gif")
                {
                    vm.IconIndicator = "gif_pending.gif";
                }

                //if device is not connected only flag the change - DO NOT SAVE TO DATABASE.  Database represents ECU values actually programmed in the ECU flash memory.
                if ((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket == null) || (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket == null))
                {
                    ChangesDetectedToBeCommittedToRAM = true; //don't clear this flag cause this method is only called if a setting was changed and then device disconnected
                }
                else //if device is connected........add change to command queue for bg thread to process
                {                   
                    byte[] cmdByteArray = new byte[] { byte1, byte2, valueByte };
                    DeviceCommand cmd = new DeviceCommand(DeviceCommandType.ThreePart, cmdByteArray);
                    lock (commandsLock)
                    {
                        commands.RemoveAll(c => c.CommandData[0] == cmd.CommandData[0] && c.CommandData[1] == cmd.CommandData[1]); //prevent duplicates
                        commands.Add(cmd); //add to command queue for bg thread to process - thread timing = 10ms   
                    }
                }

                // Set on both paths, so the pending state shows whether or not the device is
                // connected.
                ChangesDetectedToBeCommittedToRAM = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Graph writes are queued only while connected. When disconnected the change is dropped
        /// and, unlike three-part writes, the pending flag is not raised. bytesData needs at least
        /// two bytes, because those two identify the command when de-duplicating against a
        /// non-empty queue.
        /// </summary>
        public void graphWriteDeviceCallback(byte[] bytesData)
        {
            try
            {
                if (vm.IconIndicator != "gif_pending.gif")
                {
                    vm.IconIndicator = "gif_pending.gif";
                }

                if ((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) || (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null)) //if device is connected........add change to command queue for bg thread to process
                {                  
                    ChangesDetectedToBeCommittedToRAM = true;
                    DeviceCommand cmd = new DeviceCommand(DeviceCommandType.GraphWrite, bytesData);
                    lock (commandsLock)
                    {
                        // A new graph write replaces any queued command whose first two bytes
                        // match, whatever the lengths of the two payloads.
                        commands.RemoveAll(c => c.CommandData[0] == cmd.CommandData[0] && c.CommandData[1] == cmd.CommandData[1]); //prevent duplicates
                        commands.Add(cmd); //add to command queue for bg thread to process - thread timing = 10ms  
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        //called from each page when it appears and disappears, ie comes into view or is popped, also used when disconnection device
        public void setActiveRealTimePageCallback(string pageName)
        {
            activeRealTimePage = pageName;
        }

        /// <summary>
        /// Body of the background connection thread. It polls the real-time table, keeps a budget
        /// for poll errors, and sends at most one queued command per good poll. It stops only when
        /// BreakOutOfConnectionLoop or ClosingApplication is seen while unpaused. While paused it
        /// just sleeps in 10 ms steps, so those flags wait until the pause is lifted.
        /// </summary>
        public void ConnectionDoWork()
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture; //change culture so floats are logged with decimals instead of commas

                while (true)
                {
                    try
                    {
                        if (!PauseDeviceConnectionThread)
                        {
                            //if app is closing or manuallay breaking out of connection loop (from disconnect), break out of loop and allow thread to stop, which is only done at app close 
                            if (BreakOutOfConnectionLoop || ClosingApplication)
                            {
                                //set is flashing icon to false
                                if (vm.IconIndicator != "gif_disconnected.gif")
                                {
                                    vm.IconIndicator = "gif_disconnected.gif";
                                }

                                //set Device icon to white device image
                                if (vm.DeviceConnectionImage != "icon_unplugged.png")
                                {
                                    vm.DeviceConnectionImage = "icon_unplugged.png";
                                }

                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    deviceConnectionImage.IsVisible = true;
                                });

                                lastActiveConnectionTime = DateTime.Now; //prevents connection delay counter from being updated and subsequently launching a connection attempt

                                break; //exit loop and terminate thread
                            }

                            #region Connection monitoring

                            // Blocks until the device replies or the service gives up. A null or
                            // empty result counts as one failed poll.
                            byte[] res = btService.ReadRealTimeTable(App.SharedConnectedDevice);  //request RT data table from ECU and wait for reply

                            if (res == null || res.Length == 0) //no response or incorrect response - try again
                            {
                                // Worked example: with MaxPollErrorCount 50, fifty empty replies
                                // count the budget down to 0 and the fifty-first triggers the
                                // disconnect. Any good reply in between restores the full count.
                                if (PollCounter <= 0)
                                {
                                    //no response from device after PollCounter reaches 0, flag as disconnected

                                    PauseDeviceConnectionThread = true; //disable this thread until device is reconnected
                                    // Only the socket of the active transport is closed, and the
                                    // Bluetooth one only if it still reports connected.
                                    if (App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null && App.SharedConnectedDevice.btSocket.IsConnected)
                                        App.SharedConnectedDevice.btSocket.Close();
                                    else if (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null)
                                        App.SharedConnectedDevice.wifiSocket.Close();


                                    //since we received invalid response assume that device was disconnected from phone and stop trying to write to it
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        //set is flashing icon to false
                                        vm.IconIndicator = "gif_disconnected.gif";

                                        //set Device icon to white device image
                                        vm.DeviceConnectionImage = "icon_unplugged.png";

                                        deviceConnectionImage.IsVisible = true;

                                        // Reconnection starts on the UI thread after the icons
                                        // show disconnected. The loop stays paused until something
                                        // clears the flag.
                                        ReconnectDevice(false, true);
                                    });               
                                }
                                else
                                {
                                    PollCounter--; //pause so we don't spam the ECU                   
                                    Thread.Sleep(10);
                                }
                            }
                            else //response was good - process data
                            {
                                lastActiveConnectionTime = DateTime.Now;

                                // Read from the application properties on every good reply. The
                                // key must exist and hold a number; otherwise this pass throws
                                // before ProcessRealTimeData, is reported, and is retried after 10
                                // ms.
                                PollCounter = Convert.ToInt32(Xamarin.Forms.Application.Current.Properties["MaxPollErrorCount"]);

                                //parse device data response packet and store into struct so it can be accessed by the display graphics
                                ProcessRealTimeData(res);

                                //create command queue if it does not exist yet
                                if (commands == null)
                                {
                                    commands = new List<DeviceCommand>();
                                }

                                //process commands from serial queue list
                                if (commands != null && commands.Count > 0)
                                {
                                    DeviceCommand cmd;
                                    // Only the head is read under the lock. The serial write below
                                    // runs outside it, so callers adding commands never wait for a
                                    // write timeout.
                                    lock (commandsLock)
                                    {
                                        cmd = commands[0];
                                    }

                                    //wait 250ms after command is added so we reduce risk of sending commands before all info is added by different threads
                                    if (cmd.AddedDate.AddMilliseconds(250) < DateTime.Now)
                                    {
                                        int timeout = 200;
                                        if (cmd.Type == DeviceCommandType.GraphWrite)
                                        {
                                            timeout = 500; //graph write takes much longer due to the amount of data 
                                        }

                                        byte[] commandResult = btService.WriteToSerial(cmd.CommandData, App.SharedConnectedDevice, timeout);
                                        // The success test is a reply whose first byte echoes the
                                        // command's first byte, the same rule as the flash write.
                                        if (commandResult != null && commandResult.Length > 0 && commandResult[0] == cmd.CommandData[0]) 
                                        {                                        
                                            ChangesDetectedToBeCommittedToRAM = true; //a change was made and wrote to ram successfully so set flag so the 'saving icon' is displayed

                                            vm.IconIndicator = "gif_pending.gif";

                                            //remove all commands with same reference - should only be one
                                            lock (commandsLock)
                                            {
                                                commands.RemoveAll(c => c.Reference == cmd.Reference);
                                            }
                                        }
                                        else //if command fails
                                        {                                        
                                            //if change was not written successfully we don't want to show pending icon.  but only clear if pending icon is showing
                                            //because there maybe other 'pending' writes to device
                                            if (!ChangesDetectedToBeCommittedToRAM)
                                            {
                                                vm.IconIndicator = "gif_connected.gif"; //if there was a failure and it's the only command then this should be displayed backj
                                            }

                                            lock (commandsLock)
                                            {
                                                // A failed command is removed, its try count raised,
                                                // and then appended at the end. Other queued
                                                // commands get a turn before it is retried.
                                                commands.RemoveAll(c => c.Reference == cmd.Reference); //remove the failed(see below), only one should exist  
                                            }
                                            cmd.Tries++;

                                            // Tries above 10 means the eleventh failure of this
                                            // command ends the session: the queue is emptied, the
                                            // loop is told to stop, and the exit path runs.
                                            if (cmd.Tries > 10)
                                            {
                                                lock (commandsLock)
                                                {
                                                    commands = new List<DeviceCommand>();
                                                }
                                                PauseDeviceConnectionThread = false; //unpause thread to allow it to gracefully exit
                                                BreakOutOfConnectionLoop = true;

                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    DisplayAlert("Error", "The write operation to the device was not successful after 10 tries. The device will now be disconnected!", "OK");
                                                });
                                                PerformExit(true);
                                            }

                                            lock (commandsLock)
                                            {
                                                commands.Add(cmd); //re-add because it was removed above, then re-added to end of list so it is the last command processed
                                            }
                                        }

                                    } //ends if after 250ms
                                } //ends if commandManager != null
                               
                                // The 10 ms pause after each good pass sets the poll rate that the
                                // queueing callers call thread timing.
                                Thread.Sleep(10);
                            } //ends if byte response array is not null
                   
                            #endregion Connection monitoring
                        }
                        else //ends if (!PauseDeviceConnectionThread)
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A fault in one pass is reported and the loop goes on after 10 ms. Only a
                        // fault outside the loop ends the thread.
                        Crashes.TrackError(ex);
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }
}
