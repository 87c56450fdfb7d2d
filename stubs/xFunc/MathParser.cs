// Stand-in for the outside maths library's core: the parser from formula text to an expression tree.
using System;
using System.Globalization;
using System.Linq;
using xFunc.Maths.Expressions;

namespace xFunc.Maths
{
    /// <summary>
    /// Reads + - * / ^ ! ( ), invariant numbers ("1.5", ".5"), single-letter variables, Pi/pi/PI/π, the function
    /// calls name(x), root(index,radicand), log(base,argument) and log(x) (base 10); a unary minus anywhere an
    /// operand may start, and juxtaposition as multiplication ("2x", "2sin(x)"). Holds no state: thread-safe.
    /// </summary>
    public class MathParser
    {
        // Longer names first, so that "sinh" is not read as "sin".
        private static readonly string[] Names = UnaryMathExpression.Functions.Keys.Concat(new[] { "root", "log" })
            .OrderByDescending(n => n.Length).ToArray();

        public Simplifier Simplifier { get; } = new Simplifier();

        /// <summary>The tree of the text; throws FormatException on text it cannot read.</summary>
        public IMathExpression Parse(string function)
        {
            var reader = new Reader(function);
            IMathExpression e = reader.Sum();
            if (reader.Peek != '\0')
                throw new FormatException("Unexpected '" + reader.Peek + "' in " + function);
            return e;
        }

        /// <summary>Whether a variable of that name occurs in the tree.</summary>
        public static bool HasVar(IMathExpression expression, Variable arg)
        {
            return expression != null && Ex.Contains(expression, arg.Name);
        }

        private static IMathExpression Call(string name, IMathExpression a, IMathExpression b)
        {
            if (name == "log")
                return b == null ? new Log(new Number(10), a) : new Log(a, b);
            if ((name == "root") != (b != null))
                throw new FormatException("Wrong number of arguments of " + name);
            return b != null ? new Root(a, b) : UnaryMathExpression.Functions[name].Create(a);
        }

        /// <summary>One parse: the text and the read position.</summary>
        private sealed class Reader
        {
            private readonly string s;
            private int i;

            public Reader(string s)
            {
                this.s = s;
            }

            public char Peek => i < s.Length ? s[i] : '\0';

            private bool Eat(char c)
            {
                if (Peek != c)
                    return false;
                i++;
                return true;
            }

            private void Expect(char c)
            {
                if (!Eat(c))
                    throw new FormatException("'" + c + "' expected at " + i + " in " + s);
            }

            // sum := product (('+' | '-') product)*
            public IMathExpression Sum()
            {
                IMathExpression e = Product();
                while (true)
                {
                    if (Eat('+'))
                        e = new Add(e, Product());
                    else if (Eat('-'))
                        e = new Sub(e, Product());
                    else
                        return e;
                }
            }

            // product := signed (('*' | '/') signed | power)*
            private IMathExpression Product()
            {
                IMathExpression e = Signed();
                while (true)
                {
                    if (Eat('*'))
                        e = new Mul(e, Signed());
                    else if (Eat('/'))
                        e = new Div(e, Signed());
                    else if (char.IsLetterOrDigit(Peek) || Peek == '.' || Peek == '(')
                        e = new Mul(e, Power());
                    else
                        return e;
                }
            }

            // signed := '-' signed | '+' signed | power
            private IMathExpression Signed()
            {
                if (Eat('-'))
                    return new UnaryMinus(Signed());
                return Eat('+') ? Signed() : Power();
            }

            // power := postfix ('^' signed)?   (right-associative)
            private IMathExpression Power()
            {
                IMathExpression e = Postfix();
                return Eat('^') ? new Pow(e, Signed()) : e;
            }

            // postfix := atom '!'*
            private IMathExpression Postfix()
            {
                IMathExpression e = Atom();
                while (Eat('!'))
                    e = new Fact(e);
                return e;
            }

            private IMathExpression Atom()
            {
                if (Eat('('))
                {
                    IMathExpression e = Sum();
                    Expect(')');
                    return e;
                }
                int start = i;
                if (char.IsDigit(Peek) || Peek == '.')
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                        i++;
                    return new Number(double.Parse(s.Substring(start, i - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture));
                }
                if (!char.IsLetter(Peek))
                    throw new FormatException(Peek == '\0' ? "Unexpected end of " + s : "Unexpected '" + Peek + "' in " + s);
                if (string.Compare(s, i, "pi", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    i += 2;
                    return new Variable("π");
                }
                string name = Array.Find(Names, n => string.CompareOrdinal(s, i, n, 0, n.Length) == 0);
                if (name == null)
                {
                    // A single letter is a variable: "xy" is x*y.
                    i++;
                    return new Variable(s.Substring(start, 1));
                }
                i += name.Length;
                Expect('(');
                IMathExpression a = Sum(), b = Eat(',') ? Sum() : null;
                Expect(')');
                return Call(name, a, b);
            }
        }
    }
}
