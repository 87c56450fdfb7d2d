namespace WPFLight.Content
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The textures the controls draw with, built in code.
    /// </summary>
    public static class Textures
    {
        private static Texture2D pixel;

        public static void LoadContent(ContentManager content)
        {
            var service = (IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            if (service?.GraphicsDevice != null)
                GetPixel(service.GraphicsDevice);
        }

        /// <summary>
        /// A 1 x 1 white texture for backgrounds and borders.
        /// </summary>
        internal static Texture2D GetPixel(GraphicsDevice device)
        {
            if (pixel == null || pixel.IsDisposed || pixel.GraphicsDevice != device)
            {
                pixel = new Texture2D(device, 1, 1);
                pixel.SetData(new[] { Color.White });
            }
            return pixel;
        }
    }
}
