using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using WPFLight.Components;

namespace Graph3D.Screens
{
    /// <summary>
    /// A full-screen page (no parent, so it fills the 800 x 480 design area). Only the current
    /// screen is visible; Closed is raised only when a visible screen is hidden.
    /// </summary>
    public abstract class ScreenBase : Control
    {
        protected ScreenBase(Game game)
            : base(game, null)
        {
        }

        public event EventHandler Open;
        public event EventHandler Closed;

        /// <summary>
        /// The innermost control under the last touch-down, or null.
        /// </summary>
        public Control FocusedControl { get; set; }

        public virtual void Show()
        {
            Visible = true;
            Open?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide()
        {
            if (!Visible)
                return;
            Visible = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public override void OnTouchDown(TouchLocation state)
        {
            Control hit = null;
            for (Control c = HitChild(this, state.Position); c != null; c = HitChild(c, state.Position))
                hit = c;
            FocusedControl = hit;
            base.OnTouchDown(state);
        }

        static Control HitChild(Control control, Vector2 position)
        {
            return control.Children.OfType<Control>().LastOrDefault(c => c.Visible && c.Enabled && c.Alpha > 0 && c.HitTest(position));
        }
    }
}
