namespace WPFLight
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input.Touch;

    /// <summary>
    /// Maps between the design size (800 x 480) the UI is laid out in and the real back buffer.
    /// </summary>
    public static class ScreenHelper
    {
        public const int ORIGINAL_WIDTH = 800;
        public const int ORIGINAL_HEIGHT = 480;

        private static float width = ORIGINAL_WIDTH;
        private static float height = ORIGINAL_HEIGHT;

        public static void SetScreenResolution(int width, int height)
        {
            ScreenHelper.width = width;
            ScreenHelper.height = height;
        }

        /// <summary>
        /// The stretch from design units to screen pixels.
        /// </summary>
        public static Matrix GetScreenTransform()
        {
            return Matrix.CreateScale(width / ORIGINAL_WIDTH, height / ORIGINAL_HEIGHT, 1);
        }

        /// <summary>
        /// Converts a touch from screen pixels to design units, keeping its id and state.
        /// </summary>
        public static TouchLocation Unproject(TouchLocation touch)
        {
            var position = touch.Position / new Vector2(width / ORIGINAL_WIDTH, height / ORIGINAL_HEIGHT);
            return new TouchLocation(touch.Id, touch.State, position);
        }
    }
}
