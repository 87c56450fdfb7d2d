namespace WPFLight.Components
{
    /// <summary>
    /// A DataGrid row: one text per column, and the X/Y values the row stands for.
    /// </summary>
    public class DataGridItem
    {
        public DataGridItem(string[] cells)
        {
            Cells = cells;
        }

        public string[] Cells { get; }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Set once the grid has raised LoadItem for this item.
        /// </summary>
        internal bool IsLoaded { get; set; }
    }
}
