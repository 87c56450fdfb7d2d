// Stands in for Android.OS.Environment (Xamarin.Android): the device's public storage folders.
// The folder for a type is $EXTERNAL_STORAGE/<type> when that variable is set (as on Android),
// otherwise the user's Pictures folder. Like the device's, the folder exists.
using System.IO;

namespace Android.OS
{
    public static class Environment
    {
        public static string DirectoryPictures
        {
            get { return "Pictures"; }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string root = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
            string path = string.IsNullOrEmpty(root)
                ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures, System.Environment.SpecialFolderOption.DoNotVerify)
                : Path.Combine(root, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
