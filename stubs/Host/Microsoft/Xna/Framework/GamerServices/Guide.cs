// Stands in for Microsoft.Xna.Framework.GamerServices.Guide (XNA; MonoGame 3.8 dropped it): the device's
// text-entry dialog. Here the description is printed and one line is read from standard input on a
// worker; the callback then runs on that worker, with the task as its IAsyncResult.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine(description);
            Task<string> input = Task.Factory.StartNew(_ => Console.ReadLine(), state);
            input.ContinueWith(t => callback(t));
            return input;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }
    }
}
