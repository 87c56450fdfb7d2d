/*
 * Android launcher activity that hosts the game: it registers itself as the game's activity,
 * creates Graph3DGame, shows the game window as its content view and starts the game loop.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace Graph3D
{
    /// <summary>
    /// ConfigurationChanges lists keyboard and orientation changes, so Android reports them to the
    /// running activity instead of recreating it. SingleInstance keeps a single instance in its own
    /// task.
    /// </summary>
    [Activity(Label = "VisualGraph 3D"
		, MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme = "@style/Theme.Splash"
        , AlwaysRetainTaskState = false
        , LaunchMode = Android.Content.PM.LaunchMode.SingleInstance
        , ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
	public class Graph3DActivity : AndroidGameActivity
	{		
        /// <summary>
        /// The steps run in order: the activity is registered before Graph3DGame is built, and the
        /// window becomes the content view before Run.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Register App Global
            Game.Activity = this;

            // Create your application here
            var g = new Graph3DGame();

            // Assign content view
            SetContentView(g.Window);

            // and play :)
			g.Run();
        } 
	}
}
