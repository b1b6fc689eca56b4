/*
 * Sets up the Xamarin.Forms application by seeding a stored default poll error limit, showing the
 * shell page, and starting App Center analytics and crash reporting on start.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so every page reads the same device; it is null until something sets it.
        /// </summary>
        public static ConnectedDevice SharedConnectedDevice { get; set; } = null;

        public App()
        {
            InitializeComponent();

            // Adds the default of 1 only when no value is stored, so a saved value is kept.
            if (!Application.Current.Properties.ContainsKey("MaxPollErrorCount"))
            {
                Application.Current.Properties.Add("MaxPollErrorCount", 1);
                Application.Current.SavePropertiesAsync();
            }

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            AppCenter.Start
                (
                   "android={your-app-center-secret};",
                    typeof(Analytics),
                    typeof(Crashes)
                );
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
