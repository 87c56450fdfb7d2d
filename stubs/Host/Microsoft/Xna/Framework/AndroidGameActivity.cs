// Stands in for Microsoft.Xna.Framework.AndroidGameActivity (MonoGame for Android), the Android activity that
// hosts a game. PerformCreate is Android's side: the system creates the activity and calls OnCreate, with no
// saved state on a first start. SetContentView puts the game on the device's screen; here that screen is an
// 800 x 480 desktop window (full screen on a phone; a desktop display switched to 800 x 480 shows the frame
// wrongly), whose mouse plays the touch screen (TouchScreen) and shows its pointer.
using System.Reflection;
using Android.OS;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity
    {
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // MonoGame keeps the running game in the internal Game.Instance; the window does not expose it.
        public void SetContentView(GameWindow window)
        {
            Game game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ((GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).IsFullScreen = false;
            game.IsMouseVisible = true;
            TouchPanel.EnableMouseTouchPoint = true;
            game.Components.Add(new TouchScreen(game));
        }
    }
}
