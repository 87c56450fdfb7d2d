// Stands in for Android.OS.Bundle (Xamarin.Android): the saved state handed to OnCreate. The desktop
// start keeps no state, so, as on a first start on Android, OnCreate receives null.
namespace Android.OS
{
    public class Bundle
    {
    }
}
