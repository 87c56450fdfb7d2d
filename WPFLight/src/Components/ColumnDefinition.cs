/*
 * Holds a column's GridLength, which Grid reads as Width when it sizes columns; Star and Auto each
 * return a new instance on every access.
 */
namespace WPFLight.Components
{
    public class ColumnDefinition
    {
        public ColumnDefinition(GridLength width)
        {
            Width = width;
        }

        public static ColumnDefinition Star => new ColumnDefinition(GridLength.Star);

        public static ColumnDefinition Auto => new ColumnDefinition(GridLength.Auto);

        internal GridLength Width { get; }
    }
}
