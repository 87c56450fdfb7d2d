/*
 * Gives the control a 90 percent white background and a two-pixel grey border as defaults.
 */
namespace WPFLight.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A framed text entry field.
    /// </summary>
    public class TextBox : Control
    {
        public TextBox(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
            Default(() =>
            {
                Background = Color.White * 0.9f;
                BorderColor = Color.Gray;
                BorderThickness = new Thickness(2);
            });
        }
    }
}
