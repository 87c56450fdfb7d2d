namespace WPFLight
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A component drawn in the 3D scene.
    /// </summary>
    public interface IDrawable3D
    {
        void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha);
    }
}
