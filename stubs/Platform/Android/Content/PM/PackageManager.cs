// Stand-in for Xamarin.Android: PackageManager, PackageInfo and PackageInfoFlags.
namespace Android.Content.PM
{
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo();
    }

    public class PackageInfo
    {
        /// <summary>
        /// Always 1 here; Android reports the installed version code.
        /// </summary>
        public int VersionCode => 1;
    }

    public enum PackageInfoFlags
    {
    }
}
