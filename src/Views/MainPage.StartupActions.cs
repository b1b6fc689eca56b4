/*
 * Checks a newly connected device against its portal record and its own tables, then either loads
 * those tables into the app or stops with an alert. It first asks portalService for the device
 * record and, if that record forces classification, runs a serial command exchange and a portal
 * update before going on. Devices the portal does not mark as mobile capable are turned away. For
 * the rest, it reads the realtime and setup tables, stops on a non-zero lock field, and compares
 * the new product info with the previous one (serial number parts, firmware program number) to
 * choose between prompting for pending changes and reading the limit table. Device and portal
 * calls block the calling thread, while UI work is queued with MainThread.BeginInvokeOnMainThread.
 */
using MyApp.Helpers;
using MyApp.Models;
using MyApp.ViewModels;
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// ProductInfo is the earlier product record and may be null; newProductInfo is read only
        /// when ProductInfo is non-null. deviceIDTableData holds the raw bytes that become
        /// ProductDetails on every limit-table success. useDeviceSerialNumber keys both portal
        /// calls and appears in the not-enabled alert. allowReconnectPromt decides whether failures
        /// call ReconnectDevice; the not-mobile path ignores it. Nothing is returned; each failure
        /// ends the method with an alert.
        /// </summary>
        void PerformStartupActions(string useDeviceSerialNumber, Product ProductInfo, Product newProductInfo, byte[] deviceIDTableData, bool allowReconnectPromt = true)
        {
            // BeginInvokeOnMainThread only queues the delegate and returns, so the portal request
            // below can start before this message is on screen.
            MainThread.BeginInvokeOnMainThread(delegate ()
            {
                vm.LoadingIndicatorMessage = "Retrieving portal details over the internet...";
            });

            // This needs App.SharedConnectedDevice and its ProductDetails to be non-null before
            // the call. A null result is allowed: it skips the recovery block and ends in the
            // not-enabled alert at the bottom.
            var portalDevice = portalService.GetPortalDetails(useDeviceSerialNumber, App.SharedConnectedDevice.ProductDetails.CalculatedHardwareReleaseID);
            // The recovery block has no return on its success path. After a successful recovery,
            // execution still falls through to the mobile-capable check and the table reads below.
            if (portalDevice != null && portalDevice.ForceAllowClassification)
            {
                // Queued for the UI thread so the loading overlay shows the recovery step while
                // the serial exchange runs on this thread.
                MainThread.BeginInvokeOnMainThread(delegate ()
                {
                    vm.LoadingIndicatorMessage = "Recovering device...";
                });

                // When BuildClassification returns null, no command is sent and the whole recovery
                // block is skipped without any alert or return.
                var classifyCommand = DeviceHelper.BuildClassification(portalDevice, App.SharedConnectedDevice.ProductDetails);
                if (classifyCommand != null)
                {
                    // The reply is accepted only when it is non-null, non-empty and its first byte
                    // is 0xf9. For example, a null reply, an empty array, or a reply starting with
                    // 0x00 all take the failure branch.
                    var classifyResponse = btService.WriteToSerial(classifyCommand, App.SharedConnectedDevice, 250);
                    if (classifyResponse == null || classifyResponse.Length == 0 || classifyResponse[0] != 0xf9)
                    {
                        // The hide and the alert are only queued, and DisplayAlert's task is not
                        // awaited. ReconnectDevice can therefore start before the user sees the
                        // alert.
                        MainThread.BeginInvokeOnMainThread(delegate ()
                        {
                            vm.ShowLoadingIndicator = false;
                            DisplayAlert("Failure", "The device recovery failed due to no upgrade initiation code returned. Please reconnect and try again.", "Close");
                        });

                        // The early return stops any further reads on a device whose reply was
                        // rejected.
                        if (allowReconnectPromt == true)
                            ReconnectDevice(true, false);
                        return;
                    }
                    else
                    {
                        // This runs only after the device reply passed, and it records the
                        // classification on the portal side using the portal's DeviceID and the
                        // caller's serial.
                        var classifyCommandResponse = portalService.ClassifyDevice(portalDevice.DeviceID, useDeviceSerialNumber);
                        // Both conditions must hold. For example, Success true with Value 0, or
                        // Success false with Value 1, goes to the failure alert below.
                        if (classifyCommandResponse.Success == true && classifyCommandResponse.Value == 1)
                        {
                            MainThread.BeginInvokeOnMainThread(delegate ()
                            {
                                vm.LoadingIndicatorMessage = "Confriming ID table data...";
                            });

                            // The product table is read again from the device so that
                            // ProductDetails reflects its state after classification.
                            var productTableData = btService.ReadProductTable(App.SharedConnectedDevice);
                            if (productTableData != null)
                            {
                                // This replacement is not final. Each later limit-table success
                                // overwrites ProductDetails again from deviceIDTableData.
                                App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(productTableData);

                                // The success alert is queued, but the method keeps running. The
                                // mobile-capable check and its table reads follow while the alert
                                // is still up.
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    vm.ShowLoadingIndicator = false;
                                    DisplayAlert("Success", "The device was recovered successfully!", "Close");
                                });
                            }
                            else
                            {
                                // A missing product table after a successful classification is
                                // reported as a warning, and the method returns before any
                                // realtime or setup table read.
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    vm.ShowLoadingIndicator = false;
                                    DisplayAlert("Warning", "The device setup data was not read after the operation. Please reconnect your device!", "Close");
                                });

                                if (allowReconnectPromt == true)
                                    ReconnectDevice(true, false);
                                return;
                            }
                        }
                        else
                        {
                            // The portal-side rejection reuses the same wording as the
                            // serial-reply failure, so the two cases look the same to the user.
                            MainThread.BeginInvokeOnMainThread(delegate ()
                            {
                                vm.ShowLoadingIndicator = false;
                                DisplayAlert("Failure", "The device recovery failed due to no upgrade initiation code returned. Please reconnect and try again.", "Close");
                            });

                            if (allowReconnectPromt == true)
                                ReconnectDevice(true, false);
                            return;
                        }
                    }
                }
            }

            // A null portalDevice or a MobileCapable that is not true sends control to the final
            // else, which shows the not-enabled alert.
            if (portalDevice != null && portalDevice.MobileCapable == true)
            {
                // The realtime table is kept for the restart test further down, which needs
                // exactly 15 bytes with byte 9 equal to 0xfa.
                var data = btService.ReadRealTimeTable(App.SharedConnectedDevice);
                // A null realtime table ends the method before the setup table is requested.
                if (data == null)
                {
                    MainThread.BeginInvokeOnMainThread(delegate ()
                    {
                        vm.ShowLoadingIndicator = false;
                        DisplayAlert("Realtime Error", "The device restart state could not be read.", "Close");
                    });

                    if (allowReconnectPromt == true)
                        ReconnectDevice(true, false);
                    return;
                }

                // The setup table must be exactly DeviceHelper.SetupTableLength bytes long. Every
                // later read of bytes 236 to 238 relies on this length check having passed.
                var setupTableData = btService.ReadSetupDataTable(App.SharedConnectedDevice);
                if (setupTableData == null || setupTableData.Length != DeviceHelper.SetupTableLength)
                {
                    MainThread.BeginInvokeOnMainThread(delegate ()
                    {
                        vm.ShowLoadingIndicator = false;
                        DisplayAlert("Reload Error", "The device setup table could not be read.", "Ok");
                    });

                    if (allowReconnectPromt == true)
                        ReconnectDevice(true, false);
                    return;
                }

                // The lock test joins the decimal text of bytes 236, 237 and 238 and compares it
                // with "000". Only all three being zero gives "000", because each value prints at
                // least one digit and a nonzero value never prints as zeros. For example, 0,0,0
                // gives "000" and passes; 0,12,0 gives "0120" and stops here. This early test runs
                // only when the table is exactly 1794 bytes long.
                if (setupTableData != null && setupTableData.Length == 1794 && setupTableData[236].ToString() + setupTableData[237].ToString() + setupTableData[238].ToString() != "000")
                {
                    MainThread.BeginInvokeOnMainThread(delegate ()
                    {
                        vm.ShowLoadingIndicator = false;
                        DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                    });

                    if (allowReconnectPromt == true)
                        ReconnectDevice(true, false);
                    return;
                }

                // In offline-map mode, the product comparison and the limit table read are both
                // skipped. ShowLoadingIndicator, IconIndicator and PauseDeviceConnectionThread are
                // left as this method found them.
                if (vm.OfflineMap == true)
                {
                    MainThread.BeginInvokeOnMainThread(delegate ()
                    {
                        deviceConnectionImage.IsVisible = false;
                        PerformCheckLimits();
                    });
                }
                else
                {
                    // Any other realtime length or byte 9 value goes to the outer else group.
                    // Inside this group, the serials are compared by joining the decimal text of
                    // parts 3 down to 0. A null ProductInfo short-circuits that test, so
                    // newProductInfo is not touched and control goes to the else branch.
                    if (data != null && data.Length == 15 && data[9] == 0xfa)
                    {
                        //A change has been detected
                        if (ProductInfo != null && newProductInfo.DeviceSerialNumber3.ToString() + newProductInfo.DeviceSerialNumber2.ToString() + newProductInfo.DeviceSerialNumber1.ToString() + newProductInfo.DeviceSerialNumber0.ToString() == ProductInfo.DeviceSerialNumber3.ToString() + ProductInfo.DeviceSerialNumber2.ToString() + ProductInfo.DeviceSerialNumber1.ToString() + ProductInfo.DeviceSerialNumber0.ToString())
                        {
                            // Same serial with a different firmware program number goes straight
                            // to the limit table. The pending-changes flag and the hardware
                            // release are not checked on this path.
                            if (newProductInfo.FirmwareProgramNo != ProductInfo.FirmwareProgramNo)
                            {
                                //Firmware program changed
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    vm.LoadingIndicatorMessage = "Reading Limit table...";
                                });

                                // The limit table only has to be non-null and non-empty. Unlike
                                // the setup table, it has no exact length check.
                                var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                if (limitTableData != null && limitTableData.Length > 0)
                                {
                                    // All four shared fields are set before PerformCheckLimits is
                                    // queued, so the queued call sees the new product, setup and
                                    // limit data. ProductDetails comes from the caller's
                                    // deviceIDTableData, not from newProductInfo.
                                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                    App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                    // Hiding the connection image and running the limit check
                                    // happen together on the UI thread, after the shared tables
                                    // are in place.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        deviceConnectionImage.IsVisible = false;
                                        PerformCheckLimits();
                                    });

                                    // This is sent from the calling thread with this page as
                                    // sender and a null payload, after the shared device fields
                                    // are updated.
                                    MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                    //Reconnected Success
                                    PauseDeviceConnectionThread = false;
                                    // Blocks the calling thread for 250 ms between clearing
                                    // PauseDeviceConnectionThread and queuing the connected icon.
                                    System.Threading.Thread.Sleep(250);

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        // The connected icon and the hidden indicator are what
                                        // mark a completed load on screen.
                                        vm.IconIndicator = "gif_connected.gif";
                                        vm.ShowLoadingIndicator = false;
                                    });
                                }
                                else
                                {
                                    // On a missing limit table, the shared device fields and
                                    // PauseDeviceConnectionThread stay unchanged.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                        vm.ShowLoadingIndicator = false;
                                    });

                                    if (allowReconnectPromt == true)
                                        ReconnectDevice(true, false);
                                }
                            }
                            else
                            {
                                // With no pending changes, the restart is logged through
                                // addErrorCode as an Information entry with code 0xfa, the same
                                // value the realtime byte was tested against.
                                if (ChangesDetectedToBeCommittedToRAM == false)
                                {
                                    var error = new RealTimeError();
                                    error.Code = 0xfa;
                                    error.Type = RealTimeErrorType.Information;
                                    error.Description = "Device restarted";
                                    addErrorCode(error);
                                }

                                // A different hardware release only raises an alert. It does not
                                // change which branch runs next.
                                if (newProductInfo.CalculatedHardwareReleaseID != ProductInfo.CalculatedHardwareReleaseID)
                                {
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        DisplayAlert("Alert", "The hardware release differs. The new settings be loaded", "OK");
                                    });
                                }

                                // With pending changes, no limit table is read and
                                // PauseDeviceConnectionThread is not cleared here. The UI shows
                                // the pending icon, and ShowUploadDownloadConfirm is queued with
                                // (true, false, false).
                                if (ChangesDetectedToBeCommittedToRAM == true)
                                {
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.IconIndicator = "gif_pending.gif";
                                        ShowUploadDownloadConfirm(true, false, false);
                                    });
                                }
                                else
                                {
                                    // The load below matches the firmware-changed case, reached
                                    // here for the same serial and firmware with nothing pending.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.LoadingIndicatorMessage = "Reading Limit table...";
                                    });

                                    // Another read on the same connection after the realtime and
                                    // setup reads. A null or empty result leaves the earlier
                                    // shared tables in place.
                                    var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                    if (limitTableData != null && limitTableData.Length > 0)
                                    {
                                        App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                        App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                        App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                        App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                        // Queued only after the four shared fields above are set.
                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            deviceConnectionImage.IsVisible = false;
                                            PerformCheckLimits();
                                        });

                                        // Subscribers get "ReloadPage" after the shared device
                                        // data is replaced.
                                        MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                        //Reconnected Success
                                        PauseDeviceConnectionThread = false;
                                        // The same 250 ms block follows every successful load.
                                        System.Threading.Thread.Sleep(250);

                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            vm.IconIndicator = "gif_connected.gif";
                                            vm.ShowLoadingIndicator = false;
                                        });
                                    }
                                    else
                                    {
                                        // The error alert and the hidden indicator are queued. The
                                        // reconnect call below runs without waiting for the alert
                                        // to close.
                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                            vm.ShowLoadingIndicator = false;
                                        });

                                        if (allowReconnectPromt == true)
                                            ReconnectDevice(true, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This branch is reached after the restart flag when ProductInfo is
                            // null or the serial changed. The lock bytes are tested here for any
                            // table of DeviceHelper.SetupTableLength, not only for 1794 bytes.
                            if (setupTableData[236].ToString() + setupTableData[237].ToString() + setupTableData[238].ToString() != "000")
                            {
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                    vm.ShowLoadingIndicator = false;
                                });

                                // After the locked alert, this branch ends the method without
                                // reading the limit table.
                                if (allowReconnectPromt == true)
                                    ReconnectDevice(true, false);
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    vm.LoadingIndicatorMessage = "Reading Limit table...";
                                });

                                // For an unknown or different device, the limit table is loaded
                                // without checking pending changes.
                                var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                if (limitTableData != null && limitTableData.Length > 0)
                                {
                                    // The shared device takes the caller's ID table, parsed setup
                                    // table and parsed limit table, and also keeps the raw limit
                                    // bytes.
                                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                    App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        deviceConnectionImage.IsVisible = false;
                                        PerformCheckLimits();
                                    });

                                    // The broadcast comes after the tables are stored, as in the
                                    // other success paths.
                                    MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                    //Reconnected Success
                                    PauseDeviceConnectionThread = false;
                                    // Blocks the calling thread for 250 ms before the connected
                                    // icon is queued.
                                    System.Threading.Thread.Sleep(250);

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.IconIndicator = "gif_connected.gif";
                                        vm.ShowLoadingIndicator = false;
                                    });
                                }
                                else
                                {
                                    // Without a limit table, PauseDeviceConnectionThread stays as
                                    // it was.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                        vm.ShowLoadingIndicator = false;
                                    });

                                    if (allowReconnectPromt == true)
                                        ReconnectDevice(true, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without the restart flag, this branch needs a non-null ProductInfo whose
                        // joined serial text differs from newProductInfo's. For example, parts
                        // 0,0,1,2 and 0,0,1,3 give "0012" and "0013", which differ.
                        if (ProductInfo != null && newProductInfo.DeviceSerialNumber3.ToString() + newProductInfo.DeviceSerialNumber2.ToString() + newProductInfo.DeviceSerialNumber1.ToString() + newProductInfo.DeviceSerialNumber0.ToString() != ProductInfo.DeviceSerialNumber3.ToString() + ProductInfo.DeviceSerialNumber2.ToString() + ProductInfo.DeviceSerialNumber1.ToString() + ProductInfo.DeviceSerialNumber0.ToString())
                        {
                            //Sort of reconnected but different device - Error serial issuid
                            if (setupTableData[236].ToString() + setupTableData[237].ToString() + setupTableData[238].ToString() != "000")
                            {
                                // The lock bytes were already confirmed to exist by the length
                                // check, so indexing them here cannot go out of range.
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                    vm.ShowLoadingIndicator = false;
                                });

                                if (allowReconnectPromt == true)
                                    ReconnectDevice(true, false);
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    vm.LoadingIndicatorMessage = "Reading Limit table...";
                                });

                                // A different device loads its limit table whatever
                                // ChangesDetectedToBeCommittedToRAM holds.
                                var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                if (limitTableData != null && limitTableData.Length > 0)
                                {
                                    // The same four-field update used by every success path;
                                    // ProductDetails again comes from deviceIDTableData.
                                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                    App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        deviceConnectionImage.IsVisible = false;
                                        PerformCheckLimits();
                                    });

                                    // The reload broadcast follows the table update.
                                    MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                    //Reconnected Success
                                    PauseDeviceConnectionThread = false;
                                    // Same 250 ms pause, which holds the calling thread.
                                    System.Threading.Thread.Sleep(250);

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.IconIndicator = "gif_connected.gif";
                                        vm.ShowLoadingIndicator = false;
                                    });
                                }
                                else
                                {
                                    // A failed limit read after a serial change leaves the
                                    // previous tables in App.SharedConnectedDevice.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                        vm.ShowLoadingIndicator = false;
                                    });

                                    if (allowReconnectPromt == true)
                                        ReconnectDevice(true, false);
                                }
                            }
                        }
                        else if (ProductInfo != null)
                        {
                            // The serials already matched here. A changed firmware program number
                            // goes through the lock test and then the limit load, without checking
                            // pending changes.
                            if (newProductInfo.FirmwareProgramNo != ProductInfo.FirmwareProgramNo)
                            {
                                //Sort of reconnected and same device - but firmware program number changed
                                if (setupTableData[236].ToString() + setupTableData[237].ToString() + setupTableData[238].ToString() != "000")
                                {
                                    // Locked alert; the limit table is not read.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                        vm.ShowLoadingIndicator = false;
                                    });

                                    if (allowReconnectPromt == true)
                                        ReconnectDevice(true, false);
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.LoadingIndicatorMessage = "Reading Limit table...";
                                    });

                                    // The limit table is read only when all three lock bytes are
                                    // zero.
                                    var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                    if (limitTableData != null && limitTableData.Length > 0)
                                    {
                                        // The shared fields are replaced before the UI work is
                                        // queued.
                                        App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                        App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                        App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                        App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            deviceConnectionImage.IsVisible = false;
                                            PerformCheckLimits();
                                        });

                                        // Sent once the new data is stored.
                                        MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                        //Reconnected Success
                                        PauseDeviceConnectionThread = false;
                                        // Holds the calling thread for 250 ms.
                                        System.Threading.Thread.Sleep(250);

                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            vm.IconIndicator = "gif_connected.gif";
                                            vm.ShowLoadingIndicator = false;
                                        });
                                    }
                                    else
                                    {
                                        // The failure alert; whether to reconnect is left to
                                        // allowReconnectPromt.
                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                            vm.ShowLoadingIndicator = false;
                                        });

                                        if (allowReconnectPromt == true)
                                            ReconnectDevice(true, false);
                                    }
                                }
                            }
                            else
                            {
                                //Sort of reconnected and same device & same fw
                                if (ChangesDetectedToBeCommittedToRAM == true)
                                {
                                    // Same serial and firmware with pending changes: the
                                    // upload/download prompt is queued, and this method does not
                                    // clear the loading indicator itself.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.IconIndicator = "gif_pending.gif";
                                        ShowUploadDownloadConfirm(true, false, false);
                                    });
                                }
                                else
                                {

                                    // Same serial and firmware with nothing pending: the limit
                                    // table is reloaded. Unlike the restart group, no restart
                                    // error is logged and the hardware release is not compared.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.LoadingIndicatorMessage = "Reading Limit table...";
                                    });

                                    // A non-empty limit table is enough to continue.
                                    var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                    if (limitTableData != null && limitTableData.Length > 0)
                                    {
                                        // The stored data comes from the raw ID table and the two
                                        // tables read in this call.
                                        App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                        App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                        App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                        App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            deviceConnectionImage.IsVisible = false;
                                            PerformCheckLimits();
                                        });

                                        // The reload broadcast follows the table update.
                                        MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                        //Reconnected Success
                                        PauseDeviceConnectionThread = false;
                                        // Blocks the calling thread for 250 ms.
                                        System.Threading.Thread.Sleep(250);

                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            vm.IconIndicator = "gif_connected.gif";
                                            vm.ShowLoadingIndicator = false;
                                        });
                                    }
                                    else
                                    {
                                        // The failure alert, queued before the optional reconnect.
                                        MainThread.BeginInvokeOnMainThread(delegate ()
                                        {
                                            DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                            vm.ShowLoadingIndicator = false;
                                        });

                                        if (allowReconnectPromt == true)
                                            ReconnectDevice(true, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached without the restart flag when ProductInfo is null. The lock
                            // bytes decide between the locked alert and a limit load.
                            if (setupTableData[236].ToString() + setupTableData[237].ToString() + setupTableData[238].ToString() != "000")
                            {
                                // The locked alert; the method ends after the optional reconnect.
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
                                    vm.ShowLoadingIndicator = false;
                                });

                                if (allowReconnectPromt == true)
                                    ReconnectDevice(true, false);
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(delegate ()
                                {
                                    vm.LoadingIndicatorMessage = "Reading Limit table...";
                                });

                                // With no earlier product record, the limit table is loaded
                                // without any serial or firmware comparison.
                                var limitTableData = btService.ReadLimitTable(App.SharedConnectedDevice);
                                if (limitTableData != null && limitTableData.Length > 0)
                                {
                                    // The shared device takes the caller's ID table, parsed setup
                                    // and limit tables, and the raw limit bytes.
                                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(deviceIDTableData);
                                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setupTableData);
                                    App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limitTableData);
                                    App.SharedConnectedDevice.LimitTableByteArray = limitTableData;

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        deviceConnectionImage.IsVisible = false;
                                        PerformCheckLimits();
                                    });

                                    // Subscribers are told to reload after the store.
                                    MessagingCenter.Send<object, object>(this, "ReloadPage", null);

                                    //Reconnected Success
                                    PauseDeviceConnectionThread = false;
                                    // Blocks the calling thread for 250 ms.
                                    System.Threading.Thread.Sleep(250);

                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        vm.IconIndicator = "gif_connected.gif";
                                        vm.ShowLoadingIndicator = false;
                                    });
                                }
                                else
                                {
                                    // No limit table: alert, hidden indicator, and an optional
                                    // reconnect.
                                    MainThread.BeginInvokeOnMainThread(delegate ()
                                    {
                                        DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
                                        vm.ShowLoadingIndicator = false;
                                    });

                                    if (allowReconnectPromt == true)
                                        ReconnectDevice(true, false);
                                }
                            }
                        }
                    }
                }
            }
            else
            {

                // Reached when the portal returned no record or the record is not mobile capable.
                // The alert text includes the serial that was looked up.
                MainThread.BeginInvokeOnMainThread(delegate ()
                {
                    vm.ShowLoadingIndicator = false;
                    DisplayAlert("Failure", "The device(" + useDeviceSerialNumber + ") is not enabled for mobile use. Please contact your service provider.", "Close");
                });

                // Unlike the other failure paths, this reconnect does not check
                // allowReconnectPromt.
                ReconnectDevice(true, false);
            }
        }
    }
}
