// Stand-in for Xamarin.Essentials: DeviceDisplay. The text host's display never changes, so the event is never raised.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static event EventHandler<DeviceDisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    // The app's spelling of Xamarin.Essentials' DisplayInfoChangedEventArgs.
    public class DeviceDisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfo DisplayInfo { get; }
    }

    /// <summary>
    /// Empty here, while Xamarin.Essentials' DisplayInfo carries width, height, density,
    /// orientation and rotation.
    /// </summary>
    public readonly struct DisplayInfo
    {
    }
}
