/*
 * Two layout directions; Vertical is the default value.
 */
namespace WPFLight.Components
{
    public enum Orientation
    {
        Vertical, Horizontal
    }
}
