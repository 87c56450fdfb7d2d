/*
 * Vertical placement values; Top is the default value.
 */
namespace WPFLight.Components
{
    public enum VerticalAlignment
    {
        Top, Bottom, Center, Stretch
    }
}
