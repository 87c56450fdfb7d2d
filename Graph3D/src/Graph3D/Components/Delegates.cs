/*
 * Declares a float-valued function of two surface parameters, u and v.
 */
namespace Graph3D.Components
{
    internal delegate float FnDelegate(float u, float v);
}
