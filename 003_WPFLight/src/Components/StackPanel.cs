namespace WPFLight.Components
{
    using System.Linq;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Places its children one after another in Children order, each taking its size plus its margins.
    /// </summary>
    public class StackPanel : Control
    {
        public StackPanel(Game game, Control parent)
            : base(game, parent)
        {
        }

        private Orientation orientation;

        public Orientation Orientation { get => orientation; set => SetLayout(ref orientation, value); }

        protected override (float X, float Y, float W, float H) GetChildSlot(Control child)
        {
            bool vertical = Orientation == Orientation.Vertical;
            float offset = 0;
            foreach (var control in Children.OfType<Control>())
            {
                float size = vertical ? control.Height : control.Width;
                float extent = (float.IsNaN(size) ? 0 : size)
                    + (vertical ? control.Margin.Top + control.Margin.Bottom : control.Margin.Left + control.Margin.Right);
                if (control == child)
                    return vertical ? (0, offset, ActualWidth, extent) : (offset, 0, extent, ActualHeight);
                offset += extent;
            }
            return base.GetChildSlot(child);
        }
    }
}
