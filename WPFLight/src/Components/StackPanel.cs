/*
 * Lays out Control children end to end along Orientation. GetExtent gives each child's length on
 * that axis plus its two margins, GetContentSize sums these for the panel's own length, and
 * GetChildSlot walks Children in the same order so that each slot starts where the earlier ones
 * end and spans the panel's full cross size.
 */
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

        private static float GetExtent(Control control, bool vertical)
        {
            float size = vertical ? control.Height : control.Width;
            // A NaN size counts as 0, so that child takes only its margins: Height NaN with
            // margins 4 and 6 gives 10.
            return (float.IsNaN(size) ? 0 : size)
                + (vertical ? control.Margin.Top + control.Margin.Bottom : control.Margin.Left + control.Margin.Right);
        }

        // Not stretched along its orientation, the panel is as long as its children.
        protected override float GetContentSize(bool vertical) =>
            vertical == (Orientation == Orientation.Vertical) ? Children.OfType<Control>().Sum(c => GetExtent(c, vertical)) : float.NaN;

        protected override (float X, float Y, float W, float H) GetChildSlot(Control child)
        {
            bool vertical = Orientation == Orientation.Vertical;
            // With earlier extents 30 and 20, the third child starts at 50.
            float offset = 0;
            foreach (var control in Children.OfType<Control>())
            {
                float extent = GetExtent(control, vertical);
                if (control == child)
                    return vertical ? (0, offset, ActualWidth, extent) : (offset, 0, extent, ActualHeight);
                offset += extent;
            }
            // A child that is not among the Control children gets the base slot.
            return base.GetChildSlot(child);
        }
    }
}
