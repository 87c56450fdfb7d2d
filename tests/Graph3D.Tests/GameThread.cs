using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

// The tests run one at a time; every test that creates a Game runs on this one thread, because MonoGame takes the
// first thread that creates a graphics device as its UI thread. It has a SynchronizationContext, as the game's
// thread has on Android.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class GameThread
{
    private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

    static GameThread()
    {
        new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            foreach (var action in queue.GetConsumingEnumerable())
                action();
        }) { IsBackground = true }.Start();
    }

    public static void Run(Action action)
    {
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        queue.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            finally { done.Set(); }
        });
        done.Wait();
        error?.Throw();
    }
}
