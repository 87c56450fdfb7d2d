// Stands in for Android's start of the app: the system gives the UI thread a SynchronizationContext,
// creates the main activity and calls its OnCreate, which creates and runs the game on this thread.
using System.Threading;

namespace Graph3D.Launcher
{
    public static class Program
    {
        public static void Main()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            new Graph3DActivity().PerformCreate(null);
        }
    }
}
