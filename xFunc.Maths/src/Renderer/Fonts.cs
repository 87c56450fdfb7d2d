using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace xFunc.Maths.Renderer
{
    /// <summary>
    /// Represents collection of fonts used in mathematical renderer.
    /// </summary>
    public static class Fonts
    {
        /// <summary>
        /// Loads all font files using specified <see cref="ContentManager"/>.
        /// </summary>
        /// <param name="content">The content manager used to load fonts.</param>
        public static void LoadContent(ContentManager content)
        {
            // The asset names must match the content names. If any Load throws, the flags below
            // are not updated and keep their earlier values.
            Math = content.Load<SpriteFont>("Math");
            Symbol = content.Load<SpriteFont>("MathSymbol");
            Large = content.Load<SpriteFont>("Large");

            // Loading again after Dispose clears IsDisposed, so both flags reflect the most recent
            // call.
            IsLoaded = true;
            IsDisposed = false;
        }

        /// <summary>
        /// Marks all font files as disposed.
        /// </summary>
        public static void Dispose()
        {
            // Only the flag changes: IsLoaded stays true and the font properties keep their
            // references.
            IsDisposed = true;
        }

        /// <summary>
        /// Gets a value indicating whether all fonts are loaded.
        /// </summary>
        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether all fonts are disposed.
        /// </summary>
        public static bool IsDisposed { get; private set; }

        /// <summary>
        /// Gets a font used by mathematical renderer.
        /// </summary>
        public static SpriteFont Math { get; private set; }

        /// <summary>
        /// Gets a font used by mathematical renderer.
        /// </summary>
        public static SpriteFont Symbol { get; private set; }

        /// <summary>
        /// Gets a font used by mathematical renderer.
        /// </summary>
        public static SpriteFont Large { get; private set; }
    }
}
