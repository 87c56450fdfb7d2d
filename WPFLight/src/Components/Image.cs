/*
 * Draws its texture, if it has one, over the control's whole absolute rectangle, tinted white and
 * faded by the given alpha; a null texture draws nothing.
 */
namespace WPFLight.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Draws a texture stretched to its bounds.
    /// </summary>
    public class Image : Control
    {
        private readonly Texture2D texture;

        public Image(Game game, Control parent, Texture2D texture)
            : base(game, parent)
        {
            this.texture = texture;
        }

        protected override void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
            // Position and size are truncated to whole pixels, so fractional layout values lose
            // their fraction here.
            if (texture != null)
                batch.Draw(texture, new Microsoft.Xna.Framework.Rectangle((int)GetAbsoluteLeft(), (int)GetAbsoluteTop(),
                    (int)ActualWidth, (int)ActualHeight), Color.White * alpha);
        }
    }
}
