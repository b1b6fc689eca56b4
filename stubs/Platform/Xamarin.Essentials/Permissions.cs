// Stand-in for Xamarin.Essentials: Permissions and PermissionStatus. Every permission is granted.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public class StorageWrite { }

        /// <summary>
        /// Reports Granted without checking or asking, unlike Xamarin.Essentials, which queries the
        /// platform.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() => Task.FromResult(PermissionStatus.Granted);

        public static bool ShouldShowRationale<TPermission>() => false;
    }

    public enum PermissionStatus
    {
        Granted
    }
}
