using Xamarin.Forms;

namespace MyApp.Services.IO.Connection
{
    // The connection state DualInjectorsPage.Layout.cs asks for: no mocking; connected while the shared device has a socket.
    public class CommunicationsManager
    {
        public enum MockingModeEnum { DISABLED, ECU_ONLY }

        public enum ConnectionStateEnum { DISCONNECTED, CONNECTED }

        public static MockingModeEnum MockingMode { get; set; } = MockingModeEnum.DISABLED;

        public static CommunicationsManager Instance { get; } = new CommunicationsManager();

        /// <summary>
        /// CONNECTED only means that a socket object exists on either transport, not that it is
        /// still open. ConnectPage nulls the other transport's socket when it connects.
        /// </summary>
        public ConnectionStateEnum ConnectionState =>
            App.SharedConnectedDevice != null && (App.SharedConnectedDevice.btSocket != null || App.SharedConnectedDevice.wifiSocket != null)
                ? ConnectionStateEnum.CONNECTED
                : ConnectionStateEnum.DISCONNECTED;
    }

    // Status messages for the user, shown as an alert on the main page.
    public class StatusService
    {
        public static StatusService Instance { get; } = new StatusService();

        public void Notify(string message)
        {
            // The alert is posted to the main thread so Notify can be called from background work.
            // The caller does not wait for the user to dismiss it.
            Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("Status", message, "OK"));
        }
    }
}
