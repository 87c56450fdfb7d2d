/*
 * Names which of the three components, X, Y or Z, is selected.
 */
namespace Graph3D.Screens
{
    internal enum SelectedFunction
    {
        X,
        Y,
        Z
    }
}
