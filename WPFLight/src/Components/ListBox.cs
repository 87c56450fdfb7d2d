namespace WPFLight.Components
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;

    /// <summary>
    /// A list of texts, one per row. Items may be filled from any thread; the rows shown are the snapshot taken
    /// by Refresh(). A vertical drag scrolls, a tap selects the row under the finger.
    /// </summary>
    public class ListBox : Control
    {
        private const float Padding = 8, DragThreshold = 10;

        private string[] rows = new string[0];
        private string selectedItem;
        private float startY, startOffset;
        private bool dragging;

        public ListBox(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
        }

        public event EventHandler<EventArgs> SelectionChanged;

        public List<string> Items { get; } = new List<string>();

        public float VerticalOffset { get; set; }

        /// <summary>
        /// The selected text; every change, by touch or by code, raises SelectionChanged.
        /// </summary>
        public string SelectedItem
        {
            get => selectedItem;
            set
            {
                if (value == selectedItem)
                    return;
                selectedItem = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private float RowHeight => Font.LineSpacing * FontScale + 2 * Padding;

        /// <summary>
        /// Takes the rows to show from Items; it may run on any thread (the offset is clamped on the next Update).
        /// </summary>
        public void Refresh()
        {
            rows = Items.ToArray();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            VerticalOffset = ClampOffset(VerticalOffset);
        }

        private float ClampOffset(float offset) => MathHelper.Clamp(offset, 0, Math.Max(0, rows.Length * RowHeight - ActualHeight));

        public override void OnTouchDown(TouchLocation state)
        {
            base.OnTouchDown(state);
            startY = state.Position.Y;
            startOffset = VerticalOffset;
            dragging = false;
        }

        public override void OnTouchMove(TouchLocation state)
        {
            base.OnTouchMove(state);
            float dy = state.Position.Y - startY;
            dragging |= IsPressed && Math.Abs(dy) > DragThreshold;
            if (IsPressed && dragging)
                VerticalOffset = ClampOffset(startOffset - dy);
        }

        public override void OnTouchUp(TouchLocation state)
        {
            bool tap = IsPressed && !dragging && HitTest(state.Position);
            base.OnTouchUp(state);
            dragging = false;
            var shown = rows;
            int index = (int)Math.Floor((state.Position.Y - GetAbsoluteTop() + VerticalOffset) / RowHeight);
            if (tap && index >= 0 && index < shown.Length)
                SelectedItem = shown[index];
        }

        public override void ResetTouchStates()
        {
            base.ResetTouchStates();
            dragging = false;
        }

        protected override void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
            var shown = rows;
            float x = GetAbsoluteLeft(), y = GetAbsoluteTop(), rh = RowHeight;
            var color = CurrentForeground * alpha;
            for (int i = (int)(VerticalOffset / rh); i < shown.Length && i * rh - VerticalOffset < ActualHeight; i++)
            {
                float top = y + i * rh - VerticalOffset;
                if (shown[i] == SelectedItem)
                    FillRect(batch, x, top, ActualWidth, rh, color * 0.3f);
                DrawString(batch, shown[i], new Vector2(x + 2 * Padding, top + Padding), color, FontScale);
            }
        }
    }
}
