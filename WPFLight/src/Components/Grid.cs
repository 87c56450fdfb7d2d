/*
 * Lays out children in a table. The static setters record each child's row, column and spans and
 * invalidate the layout. GetChildSlot sizes every column and row, then sums them to turn a child's
 * cell into an offset and size. Fixed lengths take their value, Auto takes the largest single-span
 * child in that track, and Star shares the space left over in proportion to its factor.
 */
namespace WPFLight.Components
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Places its children in the cells of rows and columns; without definitions it has one star row or column.
    /// </summary>
    public class Grid : Control
    {
        // Per child: row, column, row span, column span.
        private readonly Dictionary<Control, int[]> cells = new Dictionary<Control, int[]>();

        public Grid(Game game, Control parent)
            : base(game, parent)
        {
        }

        public ObservableCollection<RowDefinition> RowDefinitions { get; } = NewLayoutList<RowDefinition>();

        public ObservableCollection<ColumnDefinition> ColumnDefinitions { get; } = NewLayoutList<ColumnDefinition>();

        public static void SetRow(Grid grid, Control element, int row) => grid.SetCell(element, 0, row);

        public static void SetColumn(Grid grid, Control element, int column) => grid.SetCell(element, 1, column);

        public static void SetRowSpan(Grid grid, Control element, int span) => grid.SetCell(element, 2, span);

        public static void SetColumnSpan(Grid grid, Control element, int span) => grid.SetCell(element, 3, span);

        /// <summary>
        /// The index picks the entry in the cell array: 0 row, 1 column, 2 row span, 3 column span.
        /// </summary>
        private void SetCell(Control element, int index, int value)
        {
            GetCell(element)[index] = value;
            InvalidateLayout();
        }

        private int[] GetCell(Control element)
        {
            // A child without an entry gets row 0, column 0 and spans of 1, and the entry is
            // stored from then on.
            if (!cells.TryGetValue(element, out var cell))
                cells[element] = cell = new[] { 0, 0, 1, 1 };
            return cell;
        }

        protected override (float X, float Y, float W, float H) GetChildSlot(Control child)
        {
            var cell = GetCell(child);
            // All column and row sizes are computed again on every call, so Auto tracks scan all
            // children each time.
            var (x, w) = Span(Sizes(ColumnDefinitions.Select(d => d.Width).ToList(), ActualWidth, true), cell[1], cell[3]);
            var (y, h) = Span(Sizes(RowDefinitions.Select(d => d.Height).ToList(), ActualHeight, false), cell[0], cell[2]);
            return (x, y, w, h);
        }

        private static (float, float) Span(float[] sizes, int index, int span)
        {
            // An out-of-range index is clamped to the last track, and a span is cut at the end.
            // For example, sizes [50, 100, 50] with index 5 and span 2 give index 2 and end 3,
            // which yields offset 150 and size 50.
            index = Math.Min(Math.Max(index, 0), sizes.Length - 1);
            int end = Math.Min(index + Math.Max(span, 1), sizes.Length);
            return (sizes.Take(index).Sum(), sizes.Skip(index).Take(end - index).Sum());
        }

        private float[] Sizes(List<GridLength> definitions, float total, bool columns)
        {
            // With no definitions the grid has a single track that fills the whole size.
            if (definitions.Count == 0)
                return new[] { total };
            var sizes = new float[definitions.Count];
            float stars = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                var length = definitions[i];
                // Pixel and Absolute both fall to the last branch and use Value as a fixed length.
                if (length.UnitType == GridUnitType.Star)
                    stars += length.Value;
                else if (length.UnitType == GridUnitType.Auto)
                    sizes[i] = AutoSize(i, columns);
                else
                    sizes[i] = length.Value;
            }
            // Fixed and Auto sizes are taken first and the rest is clamped at zero. For example, a
            // total of 300 with Pixel 100, Star 1 and Star 2 leaves 200, split into about 66.7 and
            // 133.3. If fixed sizes exceed the total, the star tracks get 0.
            float rest = Math.Max(0, total - sizes.Sum());
            for (int i = 0; i < sizes.Length; i++)
                if (definitions[i].UnitType == GridUnitType.Star)
                    sizes[i] = rest * definitions[i].Value / stars;
            return sizes;
        }

        // The widest (highest) child placed in the column (row) alone, margins included.
        private float AutoSize(int index, bool columns)
        {
            float size = 0;
            foreach (var child in Children.OfType<Control>())
            {
                var cell = GetCell(child);
                // Children that span more than one track, or sit in another track, do not count
                // toward an Auto size.
                if (cell[columns ? 1 : 0] != index || cell[columns ? 3 : 2] != 1)
                    continue;
                float length = columns ? child.Width : child.Height;
                // An unset (NaN) size counts as 0, so such a child adds only its margins.
                length = (float.IsNaN(length) ? 0 : length) + (columns ? child.Margin.Left + child.Margin.Right : child.Margin.Top + child.Margin.Bottom);
                size = Math.Max(size, length);
            }
            return size;
        }
    }
}
