/*
 * Label shifts text by all (Right) or half (Center) of its free width.
 */
namespace WPFLight.Components
{
    public enum TextAlignment
    {
        Left, Right, Center
    }
}
