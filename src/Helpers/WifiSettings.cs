using System;

namespace MyApp.Helpers
{
    /// <summary>
    /// The ECU's Wi-Fi address; the environment variables ECU_WIFI_HOST and ECU_WIFI_PORT override the module's default.
    /// </summary>
    public static class WifiSettings
    {
        public static string Host => Environment.GetEnvironmentVariable("ECU_WIFI_HOST") ?? "192.168.4.1";

        public static string Port => Environment.GetEnvironmentVariable("ECU_WIFI_PORT") ?? "8882";
    }
}
