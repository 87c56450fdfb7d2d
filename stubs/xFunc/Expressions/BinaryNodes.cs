// Stand-in for the outside maths library's core: the two-operand nodes (+, -, *, /, ^, n-th root, logarithm).
using System;

namespace xFunc.Maths.Expressions
{
    public class Add : BinaryMathExpression
    {
        public Add(IMathExpression left, IMathExpression right) : base(left, right) { }
        public override double Calculate(ExpressionParameters p) => Left.Calculate(p) + Right.Calculate(p);
        internal override IMathExpression Derive(Variable v) => new Add(Left.Differentiate(v), Right.Differentiate(v));
        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Add(l, r);
        public override string ToString() => Ex.Infix(Left, "+", Right, 1);
    }

    /// <summary>Left minus Right.</summary>
    public class Sub : BinaryMathExpression
    {
        public Sub(IMathExpression left, IMathExpression right) : base(left, right) { }
        public override double Calculate(ExpressionParameters p) => Left.Calculate(p) - Right.Calculate(p);
        internal override IMathExpression Derive(Variable v) => new Sub(Left.Differentiate(v), Right.Differentiate(v));
        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Sub(l, r);
        public override string ToString() => Ex.Infix(Left, "-", Right, 1);
    }

    public class Mul : BinaryMathExpression
    {
        public Mul(IMathExpression left, IMathExpression right) : base(left, right) { }
        public override double Calculate(ExpressionParameters p) => Left.Calculate(p) * Right.Calculate(p);
        internal override IMathExpression Derive(Variable v) =>
            new Add(new Mul(Left.Differentiate(v), Ex.Clone(Right)), new Mul(Ex.Clone(Left), Right.Differentiate(v)));
        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Mul(l, r);
        public override string ToString() => Ex.Infix(Left, "*", Right, 2);
    }

    /// <summary>Left (numerator) over Right (denominator).</summary>
    public class Div : BinaryMathExpression
    {
        public Div(IMathExpression left, IMathExpression right) : base(left, right) { }
        public override double Calculate(ExpressionParameters p) => Left.Calculate(p) / Right.Calculate(p);
        internal override IMathExpression Derive(Variable v)
        {
            if (!Ex.Contains(Right, v.Name))
                return new Div(Left.Differentiate(v), Ex.Clone(Right));
            return new Div(new Sub(new Mul(Left.Differentiate(v), Ex.Clone(Right)), new Mul(Ex.Clone(Left), Right.Differentiate(v))),
                new Pow(Ex.Clone(Right), new Number(2)));
        }

        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Div(l, r);
        public override string ToString() => Ex.Infix(Left, "/", Right, 2);
    }

    /// <summary>Left (base) raised to Right (exponent).</summary>
    public class Pow : BinaryMathExpression
    {
        public Pow(IMathExpression left, IMathExpression right) : base(left, right) { }
        public override double Calculate(ExpressionParameters p) => Math.Pow(Left.Calculate(p), Right.Calculate(p));

        internal override IMathExpression Derive(Variable v)
        {
            IMathExpression b = Ex.Clone(Left), n = Ex.Clone(Right);
            if (!Ex.Contains(Right, v.Name)) // n*b^(n-1)*b'
                return new Mul(new Mul(n, new Pow(b, new Sub(Ex.Clone(Right), new Number(1)))), Left.Differentiate(v));
            if (!Ex.Contains(Left, v.Name)) // b^n*ln(b)*n'
                return new Mul(new Mul(new Pow(b, n), new Ln(Ex.Clone(Left))), Right.Differentiate(v));
            // b^n*(n'*ln(b)+n*b'/b)
            return new Mul(new Pow(b, n), new Add(new Mul(Right.Differentiate(v), new Ln(Ex.Clone(Left))),
                new Div(new Mul(Ex.Clone(Right), Left.Differentiate(v)), Ex.Clone(Left))));
        }

        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Pow(l, r);
        public override string ToString() => Ex.Infix(Left, "^", Right, 4);
    }

    /// <summary>The Left-th (index) root of Right (radicand), written root(index,radicand).</summary>
    public class Root : BinaryMathExpression
    {
        public Root(IMathExpression left, IMathExpression right) : base(left, right) { }

        public override double Calculate(ExpressionParameters p)
        {
            double n = Left.Calculate(p), x = Right.Calculate(p);
            // An odd root of a negative number is real.
            if (x < 0 && Math.Abs(n % 2) == 1)
                return -Math.Pow(-x, 1 / n);
            return Math.Pow(x, 1 / n);
        }

        internal override IMathExpression Derive(Variable v) =>
            new Pow(Ex.Clone(Right), new Div(new Number(1), Ex.Clone(Left))).Differentiate(v);
        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Root(l, r);
        public override string ToString() => "root(" + Left + "," + Right + ")";
    }

    /// <summary>The logarithm of Right (argument) to the base Left, written log(base,argument).</summary>
    public class Log : BinaryMathExpression
    {
        public Log(IMathExpression left, IMathExpression right) : base(left, right) { }

        public override double Calculate(ExpressionParameters p)
        {
            double b = Left.Calculate(p), x = Right.Calculate(p);
            return b == 10 ? Math.Log10(x) : b == 2 ? Math.Log2(x) : Math.Log(x) / Math.Log(b);
        }

        internal override IMathExpression Derive(Variable v) =>
            new Div(new Ln(Ex.Clone(Right)), new Ln(Ex.Clone(Left))).Differentiate(v);
        internal override BinaryMathExpression Create(IMathExpression l, IMathExpression r) => new Log(l, r);
        public override string ToString() => "log(" + Left + "," + Right + ")";
    }
}
