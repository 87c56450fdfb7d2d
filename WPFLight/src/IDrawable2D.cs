namespace WPFLight
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A component drawn with a sprite batch in design units; the batch arrives un-begun and is returned ended.
    /// </summary>
    public interface IDrawable2D
    {
        void Draw(GameTime gameTime, SpriteBatch batch, float alpha, Matrix transform);
    }
}
