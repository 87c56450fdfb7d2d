// Stands in for the device's touch screen: the left mouse button is one finger. MonoGame's DesktopGL turns no
// mouse input into touches even with TouchPanel.EnableMouseTouchPoint set, so once per frame this reads the
// mouse and hands a Pressed, Moved or Released touch to TouchPanel's own (internal) AddEvent, the call the other
// MonoGame platforms make for their mouse, as a finger (each press gets a new touch id, as on the device).
// A touch starts only while the window is active.
using System;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    internal sealed class TouchScreen : GameComponent
    {
        private static readonly Action<int, TouchLocationState, Vector2, bool> AddEvent = typeof(TouchPanel)
            .GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) })
            .CreateDelegate<Action<int, TouchLocationState, Vector2, bool>>();

        private bool down;

        public TouchScreen(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool pressed = mouse.LeftButton == ButtonState.Pressed && (down || Game.IsActive);
            if (pressed || down)
            {
                AddEvent(0, !down ? TouchLocationState.Pressed : pressed ? TouchLocationState.Moved : TouchLocationState.Released, mouse.Position.ToVector2(), false);
            }
            down = pressed;
        }
    }
}
