namespace WPFLight.Components
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A DataGrid column: header text, width (fixed or star share), alignment and colour of its texts.
    /// </summary>
    public class ColumnHeader
    {
        public ColumnHeader(string header, GridLength width)
        {
            Header = header;
            Width = width;
        }

        public string Header { get; }

        public GridLength Width { get; }

        public TextAlignment TextAlignment { get; set; }

        public Color TextColor { get; set; } = Color.White;
    }
}
