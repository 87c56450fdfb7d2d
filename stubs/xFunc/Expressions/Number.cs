// Stand-in for the outside maths library's core: a numeric constant.
using System.Globalization;

namespace xFunc.Maths.Expressions
{
    public class Number : IMathExpression
    {
        public Number(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public IMathExpression Parent { get; set; }

        public double Calculate(ExpressionParameters parameters)
        {
            return Value;
        }

        public IMathExpression Differentiate(Variable variable)
        {
            return new Number(0);
        }

        /// <summary>Culture-invariant digits with '.', never exponent notation (then with 15 digits).</summary>
        public override string ToString()
        {
            string s = Value.ToString("R", CultureInfo.InvariantCulture);
            return s.Contains('E') ? Value.ToString("0." + new string('#', 340), CultureInfo.InvariantCulture) : s;
        }
    }
}
