namespace WPFLight.Components
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A filled, bordered area that can hold children.
    /// </summary>
    public class Rectangle : Control
    {
        public Rectangle(Game game, Control parent)
            : base(game, parent)
        {
        }
    }
}
