// Stand-in for Xamarin.Forms: namespaces the app names in `using` directives, one type each (nothing in them is used).
namespace Xamarin.Forms.Shapes
{
    public abstract class Shape : View
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public static class TabbedPage
    {
    }
}

namespace Xamarin.Forms.Internals
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class PreserveAttribute : System.Attribute
    {
    }
}
