// Stand-in for Xamarin.Android: Context, with the app's package name and package manager.
using Android.Content.PM;

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// Fixed value here, not read from a manifest.
        /// </summary>
        public string PackageName => "com.myapp";

        public PackageManager PackageManager { get; } = new PackageManager();
    }
}
