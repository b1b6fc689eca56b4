/*
 * Each StartupScope method applies one UI change to the owning MainPage through its page field: it
 * switches the view model's status icon, loading flag or loading message, hides the connection
 * image before running the limit check, or shows an alert. ConfirmPortalDetails asks the user and
 * then either runs RunStartupActions on a background task or clears the spinner and may reconnect.
 * ReceivedDataScope holds a received byte array with its parent scope and uses that data to choose
 * the first flag passed to ShowUploadDownloadConfirm.
 */
namespace MyApp.Views {
	using System;
	
	
	public partial class MainPage : Xamarin.Forms.ContentPage {
		private sealed partial class StartupScope {

			internal void HideConnectionAndCheckLimits() {
				page.deviceConnectionImage.IsVisible = false;
				page.PerformCheckLimits();
			}

			internal void ShowConnected() {
				page.vm.IconIndicator = "gif_connected.gif";
				page.vm.ShowLoadingIndicator = false;
			}

			internal void ShowLimitTableError() {
				// DisplayAlert is not awaited, so the spinner is cleared at once while the alert
				// is still open.
				page.DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
				page.vm.ShowLoadingIndicator = false;
			}

			internal void ShowPending() {
				page.vm.IconIndicator = "gif_pending.gif";
				// All three flags are false here, unlike ReceivedDataScope, which passes true as
				// the third.
				page.ShowUploadDownloadConfirm(false, false, false);
			}

			internal void ShowReadingLimitTable() {
				page.vm.LoadingIndicatorMessage = "Reading Limit table...";
			}

			internal void HideConnectionAndCheckLimits2() {
				page.deviceConnectionImage.IsVisible = false;
				page.PerformCheckLimits();
			}

			internal void ShowConnected2() {
				page.vm.IconIndicator = "gif_connected.gif";
				page.vm.ShowLoadingIndicator = false;
			}

			internal void ShowLimitTableError2() {
				page.DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
				page.vm.ShowLoadingIndicator = false;
			}

			internal void ShowLockedDevice() {
				page.DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
				page.vm.ShowLoadingIndicator = false;
			}

			internal void ShowReadingLimitTable2() {
				page.vm.LoadingIndicatorMessage = "Reading Limit table...";
			}

			internal void HideConnectionAndCheckLimits3() {
				page.deviceConnectionImage.IsVisible = false;
				page.PerformCheckLimits();
			}

			internal void ShowConnectedWithMapIntegrityWarning() {
				page.vm.IconIndicator = "gif_connected.gif";
				page.vm.ShowLoadingIndicator = false;
				// The alert is not awaited, so the icon and spinner change before the user
				// dismisses it.
				page.DisplayAlert("Map Data Integrity", "The ECU was connected to software before and the map was not saved to Flash. This means that the Map data that is now displayed may not be the same as the Map data that is saved in the Flash memory of the ECU. You may continue as is or you need to cycle the power on the ECU and restart the software.", "Ok");
			}

			internal void ShowLimitTableError3() {
				page.DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
				page.vm.ShowLoadingIndicator = false;
			}

			internal void ShowNotMobileEnabled() {
				page.vm.ShowLoadingIndicator = false;
				// With a serial of A1 the text reads "The device(A1) is not enabled for mobile
				// use...".
				page.DisplayAlert("Failure", ("The device(" + (useDeviceSerialNumber + ") is not enabled for mobile use. Please contact your service provider.")), "Close");
			}

			internal void HideLoadingIndicator() {
				page.vm.ShowLoadingIndicator = false;
			}

			/// <summary>
			/// As an async void method it returns to its caller at the first await, before the user
			/// answers.
			/// </summary>
			internal async void ConfirmPortalDetails() {
				bool confirmed = await page.DisplayAlert("Portal Confirmation", "The device is not mobile capable. Do you want to confirm portal details? Please note" +
						" that this will use data!", "Confirm", "Cancel");
				if (confirmed) {
					// RunStartupActions runs on a thread-pool thread; this branch leaves the
					// loading indicator as it was.
					await System.Threading.Tasks.Task.Run(new System.Action(RunStartupActions));
				}
				else {
					page.vm.ShowLoadingIndicator = false;
					// Reconnection only happens when allowReconnectPromt is set, after the spinner
					// is already hidden.
					if (allowReconnectPromt) {
						page.ReconnectDevice(true, false);
					}
				}
			}
		}

		private sealed class ReceivedDataScope {
			
			/// <summary>
			/// Must be assigned before ShowUploadDownloadConfirmForData runs, since it reads Length
			/// without a null check.
			/// </summary>
			public byte[] data;
			
			public MainPage.StartupScope parent;

			public ReceivedDataScope() {
			}

			internal void ShowUploadDownloadConfirmForData() {
				// The && short-circuits, so data[9] is only read when the array has exactly 15
				// bytes; a 15-byte array with 250 at index 9 gives true, while 14 bytes or any
				// other value there gives false.
				if (((data.Length == 15) 
							&& (data[9] == 250))) {
					parent.page.ShowUploadDownloadConfirm(true, false, true);
				}
				else {
					parent.page.ShowUploadDownloadConfirm(false, false, true);
				}
			}
		}
	}
}
