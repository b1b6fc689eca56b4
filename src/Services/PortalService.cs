using System;
using System.Net.Http;
using MyApp.Models;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MyApp.Services.PortalService))]

namespace MyApp.Services
{
    /// <summary>
    /// Asks the maker's portal about a device over HTTP (JSON). The portal's address is the setting PORTAL_URL
    /// (default http://127.0.0.1:8890/).
    /// </summary>
    public class PortalService : IPortalService
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private static string BaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("PORTAL_URL");
                url = string.IsNullOrWhiteSpace(url) ? "http://127.0.0.1:8890/" : url.Trim();
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>
        /// The portal's record of the device, or null when the portal refuses or cannot be reached.
        /// </summary>
        public PortalDevice GetPortalDetails(string serialNo, int hardwareTypeID)
        {
            string url = BaseUrl + "api/devices/details?serialNo=" + Uri.EscapeDataString(serialNo ?? "") + "&hardwareTypeID=" + hardwareTypeID;
            return Send<PortalDevice>(new HttpRequestMessage(HttpMethod.Get, url));
        }

        /// <summary>
        /// Asks the portal to classify the device; Success false when it refuses or cannot be reached.
        /// </summary>
        public IntResponse ClassifyDevice(int deviceID, string useDeviceSerialNumber)
        {
            string url = BaseUrl + "api/devices/classify?deviceID=" + deviceID + "&serialNo=" + Uri.EscapeDataString(useDeviceSerialNumber ?? "");
            return Send<IntResponse>(new HttpRequestMessage(HttpMethod.Post, url)) ?? new IntResponse { Success = false };
        }

        private static T Send<T>(HttpRequestMessage request) where T : class
        {
            try
            {
                using (HttpResponseMessage response = Client.Send(request))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
