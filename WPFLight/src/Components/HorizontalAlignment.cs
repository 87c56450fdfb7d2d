/*
 * Horizontal placement values; Left is the default value.
 */
namespace WPFLight.Components
{
    public enum HorizontalAlignment
    {
        Left, Right, Center, Stretch
    }
}
