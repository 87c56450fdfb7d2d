// Stand-in for the outside maths library's core: the base of the one-operand nodes, and the table of the
// functions (value and derivative by name).
using System;
using System.Collections.Generic;

namespace xFunc.Maths.Expressions
{
    public abstract class UnaryMathExpression : IMathExpression
    {
        private IMathExpression argument;

        protected UnaryMathExpression(IMathExpression argument)
        {
            Argument = argument;
        }

        public IMathExpression Argument
        {
            get { return argument; }
            set { argument = value; value?.Parent = this; }
        }

        public IMathExpression Parent { get; set; }

        /// <summary>The name written before '(': the class name in lower case (Sin: "sin", ArcSinh: "arcsinh").</summary>
        internal string Name => GetType().Name.ToLowerInvariant();

        public virtual double Calculate(ExpressionParameters parameters)
        {
            return Functions[Name].Value(Argument.Calculate(parameters), parameters);
        }

        public IMathExpression Differentiate(Variable variable)
        {
            if (!Ex.Contains(this, variable.Name))
                return new Number(0);
            return Derive(Ex.Clone(Argument), Argument.Differentiate(variable));
        }

        /// <summary>The chain rule, given a fresh copy of the argument and its derivative.</summary>
        internal virtual IMathExpression Derive(IMathExpression a, IMathExpression da)
        {
            return new Mul(Functions[Name].Derivative(a), da);
        }

        /// <summary>A new node of the same kind over the given argument.</summary>
        internal virtual UnaryMathExpression Create(IMathExpression argument)
        {
            return Functions[Name].Create(argument);
        }

        public override string ToString()
        {
            return Name + "(" + Argument + ")";
        }

        private static IMathExpression N(double value) => new Number(value);
        private static IMathExpression Sq(IMathExpression a) => new Pow(a, N(2));

        /// <summary>By name: constructor, value (the angle unit applies to trigonometric arguments and results)
        /// and derivative with respect to the argument.</summary>
        internal static readonly Dictionary<string, (Func<IMathExpression, UnaryMathExpression> Create,
            Func<double, ExpressionParameters, double> Value, Func<IMathExpression, IMathExpression> Derivative)> Functions = new()
        {
            ["sqrt"] = (a => new Sqrt(a), (x, p) => Math.Sqrt(x), a => new Div(N(1), new Mul(N(2), new Sqrt(a)))),
            ["abs"] = (a => new Abs(a), (x, p) => Math.Abs(x), a => new Div(a, new Abs(Ex.Clone(a)))),
            ["ln"] = (a => new Ln(a), (x, p) => Math.Log(x), a => new Div(N(1), a)),
            ["fact"] = (a => new Fact(a), (x, p) => Fact.Of(x), a => throw new NotSupportedException("The factorial has no derivative.")),
            ["sin"] = (a => new Sin(a), (x, p) => Math.Sin(Ex.ToRadian(x, p)), a => new Cos(a)),
            ["cos"] = (a => new Cos(a), (x, p) => Math.Cos(Ex.ToRadian(x, p)), a => new UnaryMinus(new Sin(a))),
            ["tan"] = (a => new Tan(a), (x, p) => Math.Tan(Ex.ToRadian(x, p)), a => new Div(N(1), Sq(new Cos(a)))),
            ["cot"] = (a => new Cot(a), (x, p) => 1 / Math.Tan(Ex.ToRadian(x, p)), a => new UnaryMinus(new Div(N(1), Sq(new Sin(a))))),
            ["sinh"] = (a => new Sinh(a), (x, p) => Math.Sinh(x), a => new Cosh(a)),
            ["cosh"] = (a => new Cosh(a), (x, p) => Math.Cosh(x), a => new Sinh(a)),
            ["tanh"] = (a => new Tanh(a), (x, p) => Math.Tanh(x), a => new Div(N(1), Sq(new Cosh(a)))),
            ["coth"] = (a => new Coth(a), (x, p) => 1 / Math.Tanh(x), a => new UnaryMinus(new Div(N(1), Sq(new Sinh(a))))),
            ["arcsin"] = (a => new ArcSin(a), (x, p) => Ex.FromRadian(Math.Asin(x), p), a => new Div(N(1), new Sqrt(new Sub(N(1), Sq(a))))),
            ["arccos"] = (a => new ArcCos(a), (x, p) => Ex.FromRadian(Math.Acos(x), p), a => new UnaryMinus(new Div(N(1), new Sqrt(new Sub(N(1), Sq(a)))))),
            ["arctan"] = (a => new ArcTan(a), (x, p) => Ex.FromRadian(Math.Atan(x), p), a => new Div(N(1), new Add(N(1), Sq(a)))),
            ["arccot"] = (a => new ArcCot(a), (x, p) => Ex.FromRadian(Math.PI / 2 - Math.Atan(x), p), a => new UnaryMinus(new Div(N(1), new Add(N(1), Sq(a))))),
            ["arcsinh"] = (a => new ArcSinh(a), (x, p) => Math.Asinh(x), a => new Div(N(1), new Sqrt(new Add(Sq(a), N(1))))),
            ["arccosh"] = (a => new ArcCosh(a), (x, p) => Math.Acosh(x), a => new Div(N(1), new Sqrt(new Sub(Sq(a), N(1))))),
            ["arctanh"] = (a => new ArcTanh(a), (x, p) => Math.Atanh(x), a => new Div(N(1), new Sub(N(1), Sq(a)))),
            ["arccoth"] = (a => new ArcCoth(a), (x, p) => Math.Log((x + 1) / (x - 1)) / 2, a => new Div(N(1), new Sub(N(1), Sq(a)))),
        };
    }
}
