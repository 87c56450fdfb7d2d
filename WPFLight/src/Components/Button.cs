/*
 * A touch button built on Control, which supplies the press state, hit testing and text drawing.
 * Button adds a Click that is raised on release over itself and an auto-repeat while held when
 * HasInterval is set. It also draws an optional image, a centred or placed text with a smaller
 * superscript exponent, and an optional Symbol label. OnTouchDown resets the repeat timer, Update
 * advances it and fires repeated clicks, and OnTouchUp leaves out the final click once any repeat
 * has fired.
 */
namespace WPFLight.Components
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;

    /// <summary>
    /// Raises Click when released over itself after a press on it; with HasInterval, Click repeats while held.
    /// </summary>
    public class Button : Control
    {
        /// <summary>
        /// RepeatDelay is the hold time before the first repeat. After each repeat, held drops by
        /// RepeatInterval, so the next repeat comes RepeatInterval later.
        /// </summary>
        private static readonly TimeSpan RepeatDelay = TimeSpan.FromSeconds(0.5), RepeatInterval = TimeSpan.FromSeconds(0.1);

        /// <summary>
        /// Time the button has been held since the last touch down; it grows only while pressed,
        /// enabled and with HasInterval set.
        /// </summary>
        private TimeSpan held;
        /// <summary>
        /// Set once a repeated Click has fired, so that releasing the finger does not raise one
        /// more Click.
        /// </summary>
        private bool repeated;

        public Button(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
            Default(() =>
            {
                BorderThickness = new Thickness(2);
                BorderColor = Color.White;
            });
        }

        public event EventHandler Click;

        public string Text { get; set; }

        /// <summary>
        /// Drawn as a superscript after Text.
        /// </summary>
        public string Exponent { get; set; }

        /// <summary>
        /// Payload for the caller; not drawn.
        /// </summary>
        public string InputText { get; set; }

        public Texture2D Image { get; set; }

        /// <summary>
        /// Where Image is drawn, relative to the button.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle ImageDestination { get; set; }

        /// <summary>
        /// Text position relative to the button; unset (NaN) centres the text.
        /// </summary>
        public float TextLeft { get; set; } = float.NaN;

        public float TextTop { get; set; } = float.NaN;

        public bool TextShadow { get; set; } = true;

        public bool HasInterval { get; set; }

        /// <summary>
        /// A label drawn over the button at its Left/Top relative to the button.
        /// </summary>
        public Label Symbol { get; set; }

        protected virtual void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        public override void Initialize()
        {
            // The Symbol label is initialised here only if it has not been already, before the
            // base initialisation runs.
            if (Symbol != null && !Symbol.IsInitialized)
                Symbol.Initialize();
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Symbol?.Update(gameTime);
            if (IsPressed && HasInterval && Enabled)
            {
                held += gameTime.ElapsedGameTime;
                // With the 0.5 s delay and 0.1 s interval, held reaches 0.5 s and a Click fires,
                // then held becomes 0.4 s; 0.1 s later it is 0.5 s again and fires again. The
                // result is one Click every 0.1 s after the first, and at most one per Update
                // however long the frame.
                if (held >= RepeatDelay)
                {
                    held -= RepeatInterval;
                    repeated = true;
                    OnClick();
                }
            }
        }

        public override void OnTouchDown(TouchLocation state)
        {
            base.OnTouchDown(state);
            held = TimeSpan.Zero;
            repeated = false;
        }

        public override void OnTouchUp(TouchLocation state)
        {
            // The press state is read before base.OnTouchUp runs, so that it reflects the press
            // that is ending. A click needs that press, an enabled button, no repeat and a release
            // point inside the button.
            bool click = IsPressed && Enabled && !repeated && HitTest(state.Position);
            base.OnTouchUp(state);
            if (click)
                OnClick();
        }

        public override void ResetTouchStates()
        {
            base.ResetTouchStates();
            repeated = false;
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch, float alpha, Matrix transform)
        {
            base.Draw(gameTime, batch, alpha, transform);
            // Symbol fades with the button's own Alpha and is drawn at half opacity when the
            // button is disabled.
            Symbol?.Draw(gameTime, batch, alpha * Alpha * (Enabled ? 1 : 0.5f), transform);
        }

        protected override void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
            float x = GetAbsoluteLeft(), y = GetAbsoluteTop();
            var color = CurrentForeground * alpha;
            if (Image != null)
            {
                var d = ImageDestination;
                batch.Draw(Image, new Microsoft.Xna.Framework.Rectangle((int)x + d.X, (int)y + d.Y, d.Width, d.Height), color);
            }
            var size = MeasureString(Text, FontScale);
            // The exponent is drawn at 60 percent of the text's scale.
            float exponentScale = FontScale * 0.6f;
            var exponentSize = MeasureString(Exponent, exponentScale);
            // When unset, the text plus exponent is centred. For example, width 100, text 40 and
            // exponent 10 give a left offset of (100 - 40 - 10) / 2 = 25. Vertical centring uses
            // the text's height only.
            var position = new Vector2(
                x + (float.IsNaN(TextLeft) ? (ActualWidth - size.X - exponentSize.X) / 2 : TextLeft),
                y + (float.IsNaN(TextTop) ? (ActualHeight - size.Y) / 2 : TextTop));
            // The exponent starts where the text ends and is raised by 15 percent of the text
            // height.
            var exponentPosition = position + new Vector2(size.X, -size.Y * 0.15f);
            if (TextShadow)
            {
                // The shadow is drawn one pixel right and down, in black at 60 percent of the
                // alpha, before the text so the text covers it.
                var shadow = Color.Black * (0.6f * alpha);
                DrawString(batch, Text, position + Vector2.One, shadow, FontScale);
                DrawString(batch, Exponent, exponentPosition + Vector2.One, shadow, exponentScale);
            }
            DrawString(batch, Text, position, color, FontScale);
            DrawString(batch, Exponent, exponentPosition, color, exponentScale);
        }
    }
}
