// Stands in for the Android.Content.PM enums (Xamarin.Android) that the activity's manifest attribute names,
// with Android's values. The desktop window has no launch modes, sensors or configuration changes.
using System;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        SensorLandscape = 6
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80
    }
}
