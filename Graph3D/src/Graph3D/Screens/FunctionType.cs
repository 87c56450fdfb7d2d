/*
 * Enumerates three function kinds: cartesian, parametric and spherical.
 */
namespace Graph3D.Screens
{
    public enum FunctionType
    {
        Cartesian,
        Parametric,
        Spherical
    }
}
