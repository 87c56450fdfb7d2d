using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace xFunc.Maths.Renderer
{
    /// <summary>
    /// Represents a static class that provides textures of an expression.
    /// </summary>
    public static class Textures
    {
        /// <summary>
        /// Loads textures of an expression.
        /// </summary>
        /// <param name="content">The <see cref="ContentManager"/> used to load textures.</param>
        public static void LoadContent(ContentManager content)
        {
            // Each name is an asset path relative to the content manager's root directory. A
            // missing asset throws during the load, so the later properties stay as they were and
            // IsLoaded is never set to true.
            Background = content.Load<Texture2D>("bg_button");
            Bracket = content.Load<Texture2D>("bracket");
            RootPart = content.Load<Texture2D>("rootpart");
            Root = content.Load<Texture2D>("root");
            Sqrt = content.Load<Texture2D>("sqrt");
            Div = content.Load<Texture2D>("div");

            // Set only after all six textures have loaded, so a true value means every property is
            // usable.
            IsLoaded = true;
        }
        /// <summary>
        /// Disposes textures of an expression.
        /// </summary>
        public static void Dispose()
        {
            // Calling this before LoadContent throws a NullReferenceException, because the
            // properties are still null.
            Background.Dispose();
            Bracket.Dispose();
            RootPart.Dispose();
            Sqrt.Dispose();
            Root.Dispose();
            Div.Dispose();

            // The properties keep referencing the disposed textures, so callers must check
            // IsLoaded before drawing with them.
            IsLoaded = false;
        }
        /// <summary>
        /// Gets a value indicating whether textures are loaded.
        /// </summary>
        public static bool IsLoaded { get; private set; }
        /// <summary>
        /// Gets the texture of the background of an expression.
        /// </summary>
        public static Texture2D Background { get; private set; }
        /// <summary>
        /// Gets the bracket's texture of an expression.
        /// </summary>
        public static Texture2D Bracket { get; private set; }
        /// <summary>
        /// Gets the root's part texture of an expression.
        /// </summary>
        public static Texture2D RootPart { get; private set; }
        /// <summary>
        /// Gets the squared root's texture of an expression.
        /// </summary>
        public static Texture2D Sqrt { get; private set; }
        /// <summary>
        /// Gets the root's texture of an expression.
        /// </summary>
        public static Texture2D Root { get; private set; }
        /// <summary>
        /// Gets the division's texture of an expression.
        /// </summary>
        public static Texture2D Div { get; private set; }
    }
}
