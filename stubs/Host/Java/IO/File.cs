// Stands in for Java.IO.File (Xamarin.Android's binding of java.io.File): a path on this machine.
namespace Java.IO
{
    public class File
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(path); }
        }
    }
}
