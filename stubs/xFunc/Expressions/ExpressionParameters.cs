// Stand-in for the outside maths library's core: what an evaluation needs (angle unit and variable values).
namespace xFunc.Maths.Expressions
{
    public class ExpressionParameters
    {
        public ExpressionParameters(AngleMeasurement angleMeasurement)
        {
            AngleMeasurement = angleMeasurement;
        }

        public AngleMeasurement AngleMeasurement { get; set; }

        public MathParameterCollection Parameters { get; } = new MathParameterCollection();
    }
}
