// Stand-in for the outside maths library's core: the simplifier (constant folding, neutral elements,
// like terms and like factors). It builds a new tree and leaves its input as it was.
using System;
using System.Collections.Generic;
using System.Linq;
using xFunc.Maths.Expressions;

namespace xFunc.Maths
{
    public class Simplifier
    {
        public IMathExpression Simplify(IMathExpression expression)
        {
            return SimplifyNode(expression);
        }

        private static IMathExpression SimplifyNode(IMathExpression e)
        {
            // A constant part with a whole value (the same in every angle unit) becomes a number: 2+3, ln(e), 5!.
            if (!(e is Number) && Ex.IsConstant(e) && Whole(e, out double w))
                return Num(w);
            switch (e)
            {
                case Number n:
                    return Num(n.Value);
                case Variable v:
                    return new Variable(v.Name);
                case Add or Sub or Mul or Div or UnaryMinus:
                    return SumOf(e);
                case Pow p:
                    return Power(SimplifyNode(p.Left), SimplifyNode(p.Right));
                case BinaryMathExpression b:
                    return b.Create(SimplifyNode(b.Left), SimplifyNode(b.Right));
                case UnaryMathExpression u:
                    return u.Create(SimplifyNode(u.Argument));
                default: // a foreign node (editor text): simplify what it reads as
                    return SimplifyNode(new MathParser().Parse(e.ToString()));
            }
        }

        private static bool Whole(IMathExpression e, out double value)
        {
            value = e.Calculate(new ExpressionParameters(AngleMeasurement.Radian));
            return Math.Abs(value) < 1e15 && value == Math.Round(value)
                && value == e.Calculate(new ExpressionParameters(AngleMeasurement.Degree));
        }

        /// <summary>A number; a negative one is written as a unary minus, as the parser reads "-2".</summary>
        private static IMathExpression Num(double value)
        {
            return value < 0 ? new UnaryMinus(new Number(-value)) : new Number(value == 0 ? 0 : value);
        }

        private static IMathExpression Power(IMathExpression b, IMathExpression n)
        {
            if (n is Number k && (k.Value == 0 || k.Value == 1))
                return k.Value == 0 ? new Number(1) : b;
            if (b is Number one && one.Value == 1)
                return new Number(1);
            return new Pow(b, n);
        }

        /// <summary>A product: coefficient / denominator times factors base^exponent.</summary>
        private sealed class Term
        {
            public double Coef = 1, Den = 1;
            public readonly List<Factor> Factors = new List<Factor>();
            public string Key => Den + "|" + string.Join("*", Factors.Select(f => f.Key + "^" + f.Exp).OrderBy(k => k, StringComparer.Ordinal));
        }

        private sealed class Factor
        {
            public IMathExpression Base;
            public double Exp;
            public string Key;
        }

        private static IMathExpression SumOf(IMathExpression e)
        {
            var terms = new List<Term>();
            Collect(e, 1, terms);
            // The numbers add up into one, as a fraction while all are whole: 1/3-1 to -2/3.
            List<Term> numbers = terms.FindAll(t => t.Factors.Count == 0);
            if (numbers.Count > 1)
            {
                bool whole = numbers.All(t => t.Coef == Math.Round(t.Coef) && t.Den == Math.Round(t.Den));
                var sum = new Term { Coef = 0 };
                foreach (Term t in numbers)
                {
                    sum.Coef = whole ? sum.Coef * t.Den + t.Coef * sum.Den : sum.Coef + t.Coef / t.Den;
                    sum.Den = whole ? sum.Den * t.Den : 1;
                    Reduce(sum);
                }
                terms[terms.IndexOf(numbers[0])] = sum;
                terms.RemoveAll(numbers.Contains);
            }
            terms.RemoveAll(t => t.Coef == 0);
            IMathExpression r = null;
            foreach (Term t in terms)
            {
                if (r == null)
                    r = Build(t, t.Coef < 0);
                else
                    r = t.Coef < 0 ? new Sub(r, Build(t, false)) : new Add(r, Build(t, false));
            }
            return r ?? new Number(0);
        }

        private static void Collect(IMathExpression e, double multiplier, List<Term> terms)
        {
            switch (e)
            {
                case Add a:
                    Collect(a.Left, multiplier, terms);
                    Collect(a.Right, multiplier, terms);
                    return;
                case Sub s:
                    Collect(s.Left, multiplier, terms);
                    Collect(s.Right, -multiplier, terms);
                    return;
                case UnaryMinus u:
                    Collect(u.Argument, -multiplier, terms);
                    return;
            }
            var t = new Term();
            Factorize(e, 1, t);
            t.Factors.RemoveAll(f => f.Exp == 0);
            Reduce(t);
            // A number times one sum: spread the number over its terms.
            if (t.Den == 1 && t.Factors.Count == 1 && t.Factors[0].Exp == 1 && t.Factors[0].Base is Add or Sub or UnaryMinus)
            {
                Collect(t.Factors[0].Base, multiplier * t.Coef, terms);
                return;
            }
            t.Coef *= multiplier;
            Term like = terms.Find(o => o.Key == t.Key);
            if (like == null)
                terms.Add(t);
            else
                like.Coef += t.Coef;
        }

        private static void Factorize(IMathExpression e, double exp, Term t)
        {
            switch (e)
            {
                case Mul m:
                    Factorize(m.Left, exp, t);
                    Factorize(m.Right, exp, t);
                    return;
                case Div d:
                    Factorize(d.Left, exp, t);
                    Factorize(d.Right, -exp, t);
                    return;
                case UnaryMinus u:
                    t.Coef = -t.Coef;
                    Factorize(u.Argument, exp, t);
                    return;
            }
            IMathExpression s = SimplifyNode(e);
            if (s is Mul or Div or UnaryMinus)
            {
                Factorize(s, exp, t);
                return;
            }
            if (s is Number n && (exp > 0 || n.Value != 0))
            {
                if (exp > 0)
                    t.Coef *= n.Value;
                else
                    t.Den *= n.Value;
                return;
            }
            double k = 1;
            if (s is Pow p && (p.Right is Number || p.Right is UnaryMinus { Argument: Number }))
            {
                k = p.Right.Calculate(null);
                s = p.Left;
            }
            string key = s.ToString();
            Factor like = t.Factors.Find(f => f.Key == key);
            if (like == null)
                t.Factors.Add(new Factor { Base = s, Exp = k * exp, Key = key });
            else
                like.Exp += k * exp;
        }

        /// <summary>Cancels coefficient and denominator: 4/2 to 2, 2/4 to 1/2, 1.5/2 to 0.75.</summary>
        private static void Reduce(Term t)
        {
            if (t.Den == 1 || t.Den == 0)
                return;
            double q = t.Coef / t.Den, c = Math.Abs(t.Coef), d = Math.Abs(t.Den);
            if (q == Math.Round(q) || c != Math.Round(c) || d != Math.Round(d))
            {
                t.Coef = q;
                t.Den = 1;
                return;
            }
            while (d != 0)
                (c, d) = (d, c % d);
            t.Coef = Math.Sign(q) * Math.Abs(t.Coef) / c;
            t.Den = Math.Abs(t.Den) / c;
        }

        /// <summary>The term's tree without its sign, or with it on the first element when negate is set.</summary>
        private static IMathExpression Build(Term t, bool negate)
        {
            Reduce(t);
            var top = new List<IMathExpression>();
            var bottom = new List<IMathExpression>();
            if (Math.Abs(t.Coef) != 1 || t.Factors.Count(f => f.Exp > 0) == 0)
                top.Add(new Number(Math.Abs(t.Coef)));
            if (t.Den != 1)
                bottom.Add(new Number(t.Den));
            // Constant factors (π, e, ln(2)) first, next to the number.
            foreach (Factor f in t.Factors.OrderBy(f => Ex.IsConstant(f.Base) ? 0 : 1))
            {
                double k = Math.Abs(f.Exp);
                (f.Exp > 0 ? top : bottom).Add(k == 1 ? f.Base : new Pow(f.Base, new Number(k)));
            }
            if (negate)
                top[0] = top[0] is Number n ? Num(-n.Value) : new UnaryMinus(top[0]);
            IMathExpression r = top.Aggregate((a, b) => new Mul(a, b));
            return bottom.Count == 0 ? r : new Div(r, bottom.Aggregate((a, b) => new Mul(a, b)));
        }
    }
}
