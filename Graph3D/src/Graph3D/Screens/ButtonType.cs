/*
 * Enumerates the button categories, from digits and operators to cursor, mode and bracket keys.
 */
namespace Graph3D.Screens
{
    public enum ButtonType
    {
        Shift,
        Number,
        Function,
        Operator,
        Cursor,
        Calculator,
        Mode,
        CalcMode,
        Variable,
        Bracket
    }
}
