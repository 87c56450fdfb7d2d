/*
 * Grid treats Pixel and Absolute alike as fixed lengths.
 */
namespace WPFLight.Components
{
    public enum GridUnitType
    {
        Auto, Pixel, Absolute, Star
    }
}
