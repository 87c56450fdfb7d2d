/*
 * Draws Text at the label's top edge. For right or centre alignment, it is shifted right by all or
 * half of the width left free by the measured text.
 */
namespace WPFLight.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Text drawn from the top of the label, aligned by TextAlignment.
    /// </summary>
    public class Label : Control
    {
        public Label(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
        }

        public string Text { get; set; }

        public TextAlignment TextAlignment { get; set; }

        protected override void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
            // For example, width 200 and text 80 wide leave 120 free, so right alignment starts
            // 120 in and centre 60 in. Text wider than the label makes free negative and shifts it
            // left.
            float x = GetAbsoluteLeft(), free = ActualWidth - MeasureString(Text, FontScale).X;
            if (TextAlignment == TextAlignment.Right)
                x += free;
            else if (TextAlignment == TextAlignment.Center)
                x += free / 2;
            DrawString(batch, Text, new Vector2(x, GetAbsoluteTop()), CurrentForeground * alpha, FontScale);
        }
    }
}
