// Stand-in for Xamarin.Essentials: MainThread, passing work to the app's one UI thread.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
