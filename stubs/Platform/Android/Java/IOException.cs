// Stand-in for Xamarin.Android: Java.IO.IOException, thrown when a Bluetooth connection fails.
using System;

namespace Java.IO
{
    /// <summary>
    /// Derives straight from Exception here, not from Java.Lang.Exception as on Android.
    /// </summary>
    public class IOException : Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
