// Stand-in for the outside maths library's core: shared helpers of the nodes (printing, copying, angle units).
using System;

namespace xFunc.Maths.Expressions
{
    internal static class Ex
    {
        /// <summary>Binding strength used to decide where printed text needs brackets.</summary>
        internal static int Prec(IMathExpression e)
        {
            return e switch
            {
                Add or Sub => 1,
                Mul or Div => 2,
                UnaryMinus => 3,
                Number n => n.Value < 0 ? 3 : 9,
                Pow => 4,
                Variable or UnaryMathExpression or Root or Log => 9,
                _ => 0, // foreign nodes (editor text) are always bracketed
            };
        }

        /// <summary>"l op r", bracketing so that the text parses back to the same tree.</summary>
        internal static string Infix(IMathExpression l, string op, IMathExpression r, int p)
        {
            int pl = Prec(l), pr = Prec(r);
            return Wrap(l, pl < p || (p == 4 && pl == 4)) + op + Wrap(r, pr <= p || pr == 3 || (p == 4 && pr < 9));
        }

        private static string Wrap(IMathExpression e, bool brackets)
        {
            return brackets ? "(" + e + ")" : e.ToString();
        }

        /// <summary>Whether the variable occurs in the tree.</summary>
        internal static bool Contains(IMathExpression e, string name)
        {
            return Any(e, v => v.Name == name);
        }

        /// <summary>Whether the tree holds no variables but the constants π and e.</summary>
        internal static bool IsConstant(IMathExpression e)
        {
            return !Any(e, v => v.Name != "π" && v.Name != "e");
        }

        private static bool Any(IMathExpression e, Func<Variable, bool> test)
        {
            return e switch
            {
                Variable v => test(v),
                Number => false,
                BinaryMathExpression b => Any(b.Left, test) || Any(b.Right, test),
                UnaryMathExpression u => Any(u.Argument, test),
                _ => Any(new MathParser().Parse(e.ToString()), test),
            };
        }

        /// <summary>A deep copy with fresh nodes (a node can have only one parent).</summary>
        internal static IMathExpression Clone(IMathExpression e)
        {
            return e switch
            {
                Number n => new Number(n.Value),
                Variable v => new Variable(v.Name),
                BinaryMathExpression b => b.Create(Clone(b.Left), Clone(b.Right)),
                UnaryMathExpression u => u.Create(Clone(u.Argument)),
                _ => new MathParser().Parse(e.ToString()),
            };
        }

        internal static double ToRadian(double x, ExpressionParameters p)
        {
            return p.AngleMeasurement switch
            {
                AngleMeasurement.Degree => x * Math.PI / 180,
                AngleMeasurement.Gradian => x * Math.PI / 200,
                _ => x,
            };
        }

        internal static double FromRadian(double x, ExpressionParameters p)
        {
            return p.AngleMeasurement switch
            {
                AngleMeasurement.Degree => x * 180 / Math.PI,
                AngleMeasurement.Gradian => x * 200 / Math.PI,
                _ => x,
            };
        }
    }
}
