// Stand-in for the outside maths library's core: the one-operand nodes. Each function prints as name(argument);
// its value and derivative are in UnaryMathExpression.Functions.
using System;

namespace xFunc.Maths.Expressions
{
    public class Sqrt : UnaryMathExpression { public Sqrt(IMathExpression argument) : base(argument) { } }
    public class Abs : UnaryMathExpression { public Abs(IMathExpression argument) : base(argument) { } }
    public class Ln : UnaryMathExpression { public Ln(IMathExpression argument) : base(argument) { } }
    public class Sin : UnaryMathExpression { public Sin(IMathExpression argument) : base(argument) { } }
    public class Cos : UnaryMathExpression { public Cos(IMathExpression argument) : base(argument) { } }
    public class Tan : UnaryMathExpression { public Tan(IMathExpression argument) : base(argument) { } }
    public class Cot : UnaryMathExpression { public Cot(IMathExpression argument) : base(argument) { } }
    public class Sinh : UnaryMathExpression { public Sinh(IMathExpression argument) : base(argument) { } }
    public class Cosh : UnaryMathExpression { public Cosh(IMathExpression argument) : base(argument) { } }
    public class Tanh : UnaryMathExpression { public Tanh(IMathExpression argument) : base(argument) { } }
    public class Coth : UnaryMathExpression { public Coth(IMathExpression argument) : base(argument) { } }
    public class ArcSin : UnaryMathExpression { public ArcSin(IMathExpression argument) : base(argument) { } }
    public class ArcCos : UnaryMathExpression { public ArcCos(IMathExpression argument) : base(argument) { } }
    public class ArcTan : UnaryMathExpression { public ArcTan(IMathExpression argument) : base(argument) { } }
    public class ArcCot : UnaryMathExpression { public ArcCot(IMathExpression argument) : base(argument) { } }
    public class ArcSinh : UnaryMathExpression { public ArcSinh(IMathExpression argument) : base(argument) { } }
    public class ArcCosh : UnaryMathExpression { public ArcCosh(IMathExpression argument) : base(argument) { } }
    public class ArcTanh : UnaryMathExpression { public ArcTanh(IMathExpression argument) : base(argument) { } }
    public class ArcCoth : UnaryMathExpression { public ArcCoth(IMathExpression argument) : base(argument) { } }

    /// <summary>n! for a whole n &gt;= 0, NaN otherwise; printed fact(n), read from "n!" too.</summary>
    public class Fact : UnaryMathExpression
    {
        public Fact(IMathExpression argument) : base(argument) { }

        internal static double Of(double x)
        {
            double r = x < 0 || x != Math.Floor(x) ? double.NaN : 1;
            for (int i = 2; i <= x && !double.IsInfinity(r); i++)
                r *= i;
            return r;
        }
    }

    /// <summary>The negation of the argument, printed -x or -(x).</summary>
    public class UnaryMinus : UnaryMathExpression
    {
        public UnaryMinus(IMathExpression argument) : base(argument) { }
        public override double Calculate(ExpressionParameters parameters) => -Argument.Calculate(parameters);
        internal override IMathExpression Derive(IMathExpression a, IMathExpression da) => new UnaryMinus(da);
        internal override UnaryMathExpression Create(IMathExpression a) => new UnaryMinus(a);
        public override string ToString() => Ex.Prec(Argument) > 3 ? "-" + Argument : "-(" + Argument + ")";
    }
}
