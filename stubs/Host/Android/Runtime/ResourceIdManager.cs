// Stands in for Android.Runtime.ResourceIdManager (Xamarin.Android): on the desktop there are no
// resource ids to renumber, so UpdateIdValues has nothing to do.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
