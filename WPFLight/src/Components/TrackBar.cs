/*
 * A slider that maps a touch's X position to Value. OnTouchDown, and OnTouchMove while pressed,
 * turn the position into a fraction of the travel left after the thumb width is removed. The Value
 * setter clamps that value and raises ValueChanged. OnDraw draws a dim track, a brighter filled
 * part up to the thumb, and the thumb.
 */
namespace WPFLight.Components
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;

    /// <summary>
    /// A horizontal slider. A touch puts the thumb under the finger and dragging moves it; Value stays within
    /// MinValue..MaxValue and ValueChanged is raised only when it really changes. TouchUp is raised when the
    /// finger that pressed the bar is lifted, wherever that happens.
    /// </summary>
    public class TrackBar : Control
    {
        /// <summary>
        /// Width in pixels of the thumb. The thumb's travel is the bar width minus this.
        /// </summary>
        private const float ThumbWidth = 20;

        private float current;

        public TrackBar(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
        }

        public event EventHandler ValueChanged;

        public event EventHandler TouchUp;

        public float MinValue { get; set; }

        /// <summary>
        /// MaxValue defaults to 1 and MinValue to 0, so Value runs from 0 to 1 unless both are set.
        /// </summary>
        public float MaxValue { get; set; } = 1;

        public float Value
        {
            get => current;
            set
            {
                value = MathHelper.Clamp(value, MinValue, MaxValue);
                // Values are compared exactly after clamping, so setting the same value, or one
                // clamped to the current value, raises nothing.
                if (value == current)
                    return;
                current = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void OnTouchDown(TouchLocation state)
        {
            base.OnTouchDown(state);
            SetFromPosition(state.Position.X);
        }

        public override void OnTouchMove(TouchLocation state)
        {
            base.OnTouchMove(state);
            if (IsPressed)
                SetFromPosition(state.Position.X);
        }

        public override void OnTouchUp(TouchLocation state)
        {
            // The press state is read before base.OnTouchUp runs, so that it reflects the press
            // that is ending.
            bool pressed = IsPressed;
            base.OnTouchUp(state);
            if (pressed)
                TouchUp?.Invoke(this, EventArgs.Empty);
        }

        private void SetFromPosition(float x)
        {
            // The finger is taken as the thumb's centre. For example, left 0, width 220 and x 110
            // give (110 - 10) / 200 = 0.5, which yields Value 0.5 in the range 0..1. The Max(1,
            // ...) keeps the divisor positive when the bar is no wider than the thumb.
            float t = (x - GetAbsoluteLeft() - ThumbWidth / 2) / Math.Max(1, ActualWidth - ThumbWidth);
            Value = MinValue + MathHelper.Clamp(t, 0, 1) * (MaxValue - MinValue);
        }

        protected override void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
            float x = GetAbsoluteLeft(), y = GetAbsoluteTop(), w = ActualWidth, h = ActualHeight;
            float range = MaxValue - MinValue;
            // A zero or negative range puts the thumb at the left edge.
            float thumb = x + (range > 0 ? (Value - MinValue) / range : 0) * (w - ThumbWidth);
            var color = CurrentForeground * alpha;
            FillRect(batch, x, y + h / 2 - 2, w, 4, color * 0.4f);
            FillRect(batch, x, y + h / 2 - 2, thumb - x, 4, color);
            FillRect(batch, thumb, y, ThumbWidth, h, color);
        }
    }
}
