namespace WPFLight.Components
{
    using System;

    /// <summary>
    /// Raised by a DataGrid for a row it is about to show, so the handler can fill the item's cells.
    /// </summary>
    public class LoadItemEventArgs : EventArgs
    {
        public LoadItemEventArgs(DataGridItem item)
        {
            Item = item;
        }

        public DataGridItem Item { get; }
    }
}
