// Stand-in for Xamarin.Android: ParcelUuid.
using Java.Util;

namespace Android.OS
{
    public class ParcelUuid
    {
        public ParcelUuid(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }
    }
}
