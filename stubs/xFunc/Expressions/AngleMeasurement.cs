// Stand-in for the outside maths library's core: the angle unit of the trigonometric functions.
namespace xFunc.Maths.Expressions
{
    public enum AngleMeasurement
    {
        Degree,
        Radian,
        Gradian
    }
}
