namespace MyApp.Views {
	using System;
	
	
	public partial class MainPage : Xamarin.Forms.ContentPage {
		private sealed partial class am {

			internal void HideConnectionAndCheckLimits() {
				uo.deviceConnectionImage.IsVisible = false;
				uo.PerformCheckLimits();
			}

			internal void ShowConnected() {
				uo.vm.IconIndicator = "gif_connected.gif";
				uo.vm.ShowLoadingIndicator = false;
			}

			internal void ShowLimitTableError() {
				uo.DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
				uo.vm.ShowLoadingIndicator = false;
			}

			internal void ShowPending() {
				uo.vm.IconIndicator = "gif_pending.gif";
				uo.ShowUploadDownloadConfirm(false, false, false);
			}

			internal void ShowReadingLimitTable() {
				uo.vm.LoadingIndicatorMessage = "Reading Limit table...";
			}

			internal void HideConnectionAndCheckLimits2() {
				uo.deviceConnectionImage.IsVisible = false;
				uo.PerformCheckLimits();
			}

			internal void ShowConnected2() {
				uo.vm.IconIndicator = "gif_connected.gif";
				uo.vm.ShowLoadingIndicator = false;
			}

			internal void ShowLimitTableError2() {
				uo.DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
				uo.vm.ShowLoadingIndicator = false;
			}

			internal void ShowLockedDevice() {
				uo.DisplayAlert("Locked Device", "The device is locked. Please use our full desktop software to access or unlock the device.", "Close");
				uo.vm.ShowLoadingIndicator = false;
			}

			internal void ShowReadingLimitTable2() {
				uo.vm.LoadingIndicatorMessage = "Reading Limit table...";
			}

			internal void HideConnectionAndCheckLimits3() {
				uo.deviceConnectionImage.IsVisible = false;
				uo.PerformCheckLimits();
			}

			internal void ShowConnectedWithMapIntegrityWarning() {
				uo.vm.IconIndicator = "gif_connected.gif";
				uo.vm.ShowLoadingIndicator = false;
				uo.DisplayAlert("Map Data Integrity", "The ECU was connected to software before and the map was not saved to Flash. This means that the Map data that is now displayed may not be the same as the Map data that is saved in the Flash memory of the ECU. You may continue as is or you need to cycle the power on the ECU and restart the software.", "Ok");
			}

			internal void ShowLimitTableError3() {
				uo.DisplayAlert("Error", "Limit Table was not read Please reconnect and try again.", "Close");
				uo.vm.ShowLoadingIndicator = false;
			}

			internal void ShowNotMobileEnabled() {
				uo.vm.ShowLoadingIndicator = false;
				uo.DisplayAlert("Failure", ("The device(" + (useDeviceSerialNumber + ") is not enabled for mobile use. Please contact your service provider.")), "Close");
			}

			internal void HideLoadingIndicator() {
				uo.vm.ShowLoadingIndicator = false;
			}

			internal async void ConfirmPortalDetails() {
				bool confirmed = await uo.DisplayAlert("Portal Confirmation", "The device is not mobile capable. Do you want to confirm portal details? Please note" +
						" that this will use data!", "Confirm", "Cancel");
				if (confirmed) {
					await System.Threading.Tasks.Task.Run(new System.Action(wq));
				}
				else {
					uo.vm.ShowLoadingIndicator = false;
					if (allowReconnectPromt) {
						uo.ReconnectDevice(true, false);
					}
				}
			}
		}

		private sealed class ReceivedDataScope {
			
			public byte[] data;
			
			public MainPage.am parent;

			public ReceivedDataScope() {
			}

			internal void ShowUploadDownloadConfirmForData() {
				if (((data.Length == 15) 
							&& (data[9] == 250))) {
					parent.uo.ShowUploadDownloadConfirm(true, false, true);
				}
				else {
					parent.uo.ShowUploadDownloadConfirm(false, false, true);
				}
			}
		}
	}
}
