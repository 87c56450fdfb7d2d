/*
 * Holds a row's GridLength, which Grid reads as Height; Star returns a new instance on each
 * access.
 */
namespace WPFLight.Components
{
    public class RowDefinition
    {
        public RowDefinition(GridLength height)
        {
            Height = height;
        }

        public static RowDefinition Star => new RowDefinition(GridLength.Star);

        internal GridLength Height { get; }
    }
}
