// Stand-in for Xamarin.Forms: Forms.Init, which joins Xamarin.Forms to the platform (here the text host) on the UI thread.
using Xamarin.Forms.Platform.Text;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // The calling thread becomes the UI thread. Messages, routes and services of an earlier run are forgotten.
        public static void Init(TextHost host)
        {
            MessagingCenter.Reset();
            Routing.Reset();
            DependencyService.Reset();
            host.AttachUiThread();
            Dispatcher.Current = host.Dispatcher;
            TextHost.Current = host;
        }
    }
}
