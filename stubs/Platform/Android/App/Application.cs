// Stand-in for Xamarin.Android: Android.App.Application.Context.
using Android.Content;

namespace Android.App
{
    public class Application
    {
        public static Context Context { get; } = new Context();
    }
}
