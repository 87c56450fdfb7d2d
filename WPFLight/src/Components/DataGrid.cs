namespace WPFLight.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;

    /// <summary>
    /// A table with a header row. Items may be filled from any thread; the rows shown are the snapshot taken by
    /// Refresh(). Only the rows in view are drawn, and LoadItem is raised once per item when its row first comes
    /// into view, so the handler can fill its cells. A vertical drag scrolls.
    /// </summary>
    public class DataGrid : Control
    {
        private const float Padding = 8, DragThreshold = 10;

        private DataGridItem[] rows = new DataGridItem[0];
        private float offset, startY, startOffset;
        private bool dragging;

        public DataGrid(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
            ScissorTest = true;
        }

        public event EventHandler<LoadItemEventArgs> LoadItem;

        public List<ColumnHeader> Columns { get; } = new List<ColumnHeader>();

        public List<DataGridItem> Items { get; } = new List<DataGridItem>();

        private float RowHeight => Font.LineSpacing * FontScale + 2 * Padding;

        /// <summary>
        /// Takes the rows to show from Items; it may run on any thread (the offset is clamped on the next Update).
        /// </summary>
        public void Refresh()
        {
            rows = Items.ToArray();
        }

        // The header row stays in place; the rows scroll below it.
        private float ClampOffset(float value) => MathHelper.Clamp(value, 0, Math.Max(0, (rows.Length + 1) * RowHeight - ActualHeight));

        private (int First, int End) RowsInView(int count)
        {
            float rh = RowHeight;
            return ((int)(offset / rh), Math.Min(count, (int)Math.Ceiling((offset + ActualHeight - rh) / rh)));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            var shown = rows;
            offset = ClampOffset(offset);
            if (!IsVisible())
                return;
            var (first, end) = RowsInView(shown.Length);
            for (int i = first; i < end; i++)
            {
                if (shown[i].IsLoaded)
                    continue;
                shown[i].IsLoaded = true;
                LoadItem?.Invoke(this, new LoadItemEventArgs(shown[i]));
            }
        }

        public override void OnTouchDown(TouchLocation state)
        {
            base.OnTouchDown(state);
            startY = state.Position.Y;
            startOffset = offset;
            dragging = false;
        }

        public override void OnTouchMove(TouchLocation state)
        {
            base.OnTouchMove(state);
            float dy = state.Position.Y - startY;
            dragging |= IsPressed && Math.Abs(dy) > DragThreshold;
            if (IsPressed && dragging)
                offset = ClampOffset(startOffset - dy);
        }

        public override void ResetTouchStates()
        {
            base.ResetTouchStates();
            dragging = false;
        }

        protected override void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
            var shown = rows;
            float x = GetAbsoluteLeft(), y = GetAbsoluteTop(), w = ActualWidth, rh = RowHeight;
            float stars = Columns.Where(c => c.Width.UnitType == GridUnitType.Star).Sum(c => c.Width.Value);
            float rest = w - Columns.Where(c => c.Width.UnitType != GridUnitType.Star).Sum(c => c.Width.Value);
            var widths = Columns.Select(c => c.Width.UnitType == GridUnitType.Star ? rest * c.Width.Value / stars : c.Width.Value).ToArray();
            var (first, end) = RowsInView(shown.Length);
            for (int i = first; i < end; i++)
            {
                // A row partly under the header waits until it has scrolled out from under it.
                float top = y + (i + 1) * rh - offset;
                if (top >= y + rh)
                    DrawRow(batch, shown[i].Cells, x, top, widths, alpha);
            }
            DrawRow(batch, Columns.Select(c => c.Header).ToArray(), x, y, widths, alpha);
            FillRect(batch, x, y + rh - 1, w, 1, CurrentForeground * (0.3f * alpha));
        }

        private void DrawRow(SpriteBatch batch, string[] cells, float x, float y, float[] widths, float alpha)
        {
            for (int c = 0; c < widths.Length && c < cells.Length; x += widths[c], c++)
            {
                float free = widths[c] - 2 * Padding - MeasureString(cells[c], FontScale).X;
                var align = Columns[c].TextAlignment;
                float left = x + Padding + (align == TextAlignment.Right ? free : align == TextAlignment.Center ? free / 2 : 0);
                DrawString(batch, cells[c], new Vector2(left, y + Padding), Columns[c].TextColor * alpha, FontScale);
            }
        }
    }
}
