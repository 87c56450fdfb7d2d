/*
 * Keeps a formula as a string in which each '$' stands for a structured part, with a list of parts
 * in the same order. Every edit changes the text and the list together, and Ordinal, the number of
 * '$' before a position, maps a character to its part. ToString splices the parts back into plain
 * text, so Calculate and Differentiate parse the whole formula again with MathParser each time.
 * The tree constructor goes the other way: it writes an expression tree as text, adding only the
 * brackets that precedence needs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using xFunc.Maths.Expressions;

namespace xFunc.Maths.Renderer
{
    /// <summary>
    /// An editable formula: plain characters, and a '$' for every structured part (power, fraction,
    /// roots, log, functions), whose node holds further text expressions as its operands. The cursor
    /// is the InputExtensions one; it stays at a part's '$' while the part is edited.
    /// </summary>
    public class TextExpression : IMathExpression
    {
        private string text = "";
        /// <summary>
        /// Rule: the count of this list always equals the number of '$' in text, and entry k
        /// belongs to the k-th '$'.
        /// </summary>
        private readonly List<IMathExpression> slots = new List<IMathExpression>(); // in '$' order

        public TextExpression()
        {
        }

        /// <summary>
        /// The text is stored with no parts; InsertExponent uses this and adds the parts of its
        /// slice afterwards.
        /// </summary>
        public TextExpression(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Writes a tree as text: + - * and numbers, variables, minus and '!' inline, every other
        /// node as a new part of the same kind over new text expressions.
        /// </summary>
        public TextExpression(IMathExpression exp)
        {
            // Level 0: the top of a formula takes any expression without brackets.
            Write(exp, 0);
        }

        public IMathExpression Parent { get; set; }

        public string Text
        {
            get { return text; }
        }

        /// <summary>The part at the cursor, or null when the cursor is not on a '$'.</summary>
        public IMathExpression CurrentExpression
        {
            get
            {
                int i = this.GetCursorIndex();
                // A cursor at the end of the text (i == length) gives null.
                return i < text.Length && text[i] == '$' ? GetExpression(i) : null;
            }
        }

        /// <summary>The part of the '$' at that character position.</summary>
        public IMathExpression GetExpression(int position)
        {
            // Example: in "x$+$", position 3 has one '$' before it, so it selects the second part.
            return slots[Ordinal(position)];
        }

        public bool IsEmpty()
        {
            return text.Length == 0;
        }

        public void Clear()
        {
            text = "";
            slots.Clear();
            this.Reset();
        }

        public void Insert(char c)
        {
            // Cursor is clamped to the text length, so an index past the end inserts at the end.
            int i = Cursor;
            text = text.Insert(i, c.ToString());
            this.SetCursorIndex(i + 1);
        }

        /// <summary>
        /// The operand left of the cursor (number, letter, bracket group or part, with any '!')
        /// becomes the base. With an empty exponent the exponent takes the focus.
        /// </summary>
        public void InsertExponent(string exponent)
        {
            // Example: "2+x!" with the cursor at 4 gives j = 2, so "x!" becomes the base. k is the
            // index of the first part inside the slice and n the number of parts in it.
            int i = Cursor, j = OperandStart(i), k = Ordinal(j), n = Ordinal(i) - k;
            var b = new TextExpression(text.Substring(j, i - j));
            // The slice's parts move into the base and get it as their parent, which keeps the
            // '$'/part rule in both expressions.
            b.slots.AddRange(slots.GetRange(k, n));
            slots.RemoveRange(k, n);
            b.slots.ForEach(s => s.Parent = b);
            text = text.Remove(j, i - j);
            var pow = new Pow(b, new TextExpression(exponent));
            InsertPart(j, pow);
            // With an exponent, the cursor goes past the new '$'. With an empty one, it stays on
            // the '$' so CurrentExpression is the Pow, and the exponent gets the focus.
            this.SetCursorIndex(exponent.Length > 0 ? j + 1 : j);
            if (exponent.Length == 0)
                pow.Right.Focus();
        }

        public void InsertSin() { InsertFunction(new Sin(new TextExpression())); }
        public void InsertCos() { InsertFunction(new Cos(new TextExpression())); }
        public void InsertTan() { InsertFunction(new Tan(new TextExpression())); }
        public void InsertCot() { InsertFunction(new Cot(new TextExpression())); }
        public void InsertSinh() { InsertFunction(new Sinh(new TextExpression())); }
        public void InsertCosh() { InsertFunction(new Cosh(new TextExpression())); }
        public void InsertTanh() { InsertFunction(new Tanh(new TextExpression())); }
        public void InsertCoth() { InsertFunction(new Coth(new TextExpression())); }
        public void InsertASin() { InsertFunction(new ArcSin(new TextExpression())); }
        public void InsertACos() { InsertFunction(new ArcCos(new TextExpression())); }
        public void InsertATan() { InsertFunction(new ArcTan(new TextExpression())); }
        public void InsertACot() { InsertFunction(new ArcCot(new TextExpression())); }
        public void InsertASinh() { InsertFunction(new ArcSinh(new TextExpression())); }
        public void InsertACosh() { InsertFunction(new ArcCosh(new TextExpression())); }
        public void InsertATanh() { InsertFunction(new ArcTanh(new TextExpression())); }
        public void InsertACoth() { InsertFunction(new ArcCoth(new TextExpression())); }
        public void InsertAbs() { InsertFunction(new Abs(new TextExpression())); }
        public void InsertLn() { InsertFunction(new Ln(new TextExpression())); }
        public void InsertSqrt() { InsertFunction(new Sqrt(new TextExpression())); }
        public void InsertRoot() { InsertBinary(new Root(new TextExpression(), new TextExpression())); }
        public void InsertLog() { InsertBinary(new Log(new TextExpression(), new TextExpression())); }
        public void InsertDiv() { InsertBinary(new Div(new TextExpression(), new TextExpression())); }

        /// <summary>Backspace (false) removes the character before the cursor, forward the one at it.</summary>
        public void Remove(bool forward)
        {
            // Backspace works on the character before the cursor, forward delete on the one at it;
            // an index outside the text does nothing.
            int i = Cursor - (forward ? 0 : 1);
            if (i < 0 || i >= text.Length)
                return;
            // Deleting a '$' also drops its part, so the list stays in step with the text.
            if (text[i] == '$')
                slots.RemoveAt(Ordinal(i));
            text = text.Remove(i, 1);
            // A forward delete keeps the cursor, because the next character shifts into it.
            if (!forward)
                this.SetCursorIndex(i);
        }

        public double Calculate(ExpressionParameters parameters)
        {
            return new MathParser().Parse(ToString()).Calculate(parameters);
        }

        public IMathExpression Differentiate(Variable variable)
        {
            return new MathParser().Parse(ToString()).Differentiate(variable);
        }

        /// <summary>The text for the parser: each '$' becomes its part; an empty part reads as "()".</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            int k = 0;
            foreach (char c in text)
            {
                if (c != '$')
                {
                    sb.Append(c);
                    continue;
                }
                IMathExpression e = slots[k++];
                var b = e as BinaryMathExpression;
                // Pow and Div are written here with grouped operands; other parts supply their own
                // text.
                if (e is Pow || e is Div)
                {
                    string s = Group(b.Left) + (e is Pow ? "^" : "/") + Group(b.Right);
                    // The result is bracketed unless this '$' is the whole text. For example, a
                    // Div of 1 and x after "2*" gives "2*(1/x)", but alone it gives "1/x".
                    sb.Append(text.Length > 1 ? "(" + s + ")" : s);
                }
                else
                    sb.Append(e);
            }
            return sb.ToString();
        }

        private static string Group(IMathExpression operand)
        {
            string s = operand.ToString();
            bool single = s.Length == 1 && char.IsLetter(s[0]);
            // Only a single letter or a run of digits and points stays bare: "12.5" and "x" are
            // kept, while "x+1" becomes "(x+1)". Empty text matches neither test and becomes "()".
            bool number = s.Length > 0 && s.Trim("0123456789.".ToCharArray()).Length == 0;
            return single || number ? s : "(" + s + ")";
        }

        private int Cursor
        {
            get { return Math.Min(this.GetCursorIndex(), text.Length); }
        }

        /// <summary>
        /// This counts the '$' in text[0, position), so position must not exceed the text length.
        /// </summary>
        private int Ordinal(int position)
        {
            int n = 0;
            for (int j = 0; j < position; j++)
                if (text[j] == '$')
                    n++;
            return n;
        }

        private void InsertPart(int i, IMathExpression part)
        {
            // The index is taken before the '$' is inserted, so the part lands at the index of its
            // new '$'.
            slots.Insert(Ordinal(i), part);
            text = text.Insert(i, "$");
            part.Parent = this;
        }

        // The cursor stays at the '$' while the argument is edited.
        private void InsertFunction(UnaryMathExpression function)
        {
            InsertPart(Cursor, function);
            function.Argument.Focus();
        }

        private void InsertBinary(BinaryMathExpression binary)
        {
            // The first operand takes the focus first.
            InsertPart(Cursor, binary);
            binary.Left.Focus();
        }

        /// <summary>
        /// Scans left from i: it skips any '!' and then takes one balanced bracket group, a run of
        /// digits and points, or one variable, constant or '$'. If nothing matches, it returns i,
        /// so the base is empty. Example: in "3*(a+b)!" at 8, the '!' is skipped and the group goes
        /// back to the '(' at 2.
        /// </summary>
        private int OperandStart(int i)
        {
            int j = i;
            while (j > 0 && InputHelper.IsFact(text[j - 1]))
                j--;
            if (j > 0 && text[j - 1] == ')')
            {
                // Depth rises on ')' and falls on '('; the loop stops when the group is balanced.
                // Without a matching '(' it runs to 0.
                for (int depth = 0; j > 0; )
                {
                    char c = text[--j];
                    depth += c == ')' ? 1 : c == '(' ? -1 : 0;
                    if (depth == 0)
                        break;
                }
            }
            else if (j > 0 && (InputHelper.IsNumber(text[j - 1]) || InputHelper.IsDecimalPoint(text[j - 1])))
            {
                while (j > 0 && (InputHelper.IsNumber(text[j - 1]) || InputHelper.IsDecimalPoint(text[j - 1])))
                    j--;
            }
            else if (j > 0 && (InputHelper.IsVariable(text[j - 1]) || InputHelper.IsConstant(text[j - 1]) || text[j - 1] == '$'))
                j--;
            return j;
        }

        // level: what the place needs: 0 anything, 1 no sum or minus, 2 no product either, 3 an atom.
        private void Write(IMathExpression e, int level)
        {
            // own is what this node gives: sums, differences, minus and negative numbers 0,
            // products 1, everything else 3. For example, Mul(Add(a, b), c) writes "(a+b)*c",
            // because 0 < 1.
            int own = e is Add || e is Sub || e is UnaryMinus || e is Number && ((Number)e).Value < 0 ? 0 : e is Mul ? 1 : 3;
            if (own < level)
                text += "(";
            if (e is Add || e is Sub || e is Mul)
            {
                var b = (BinaryMathExpression)e;
                Write(b.Left, own);
                text += InputHelper.GetOperatorChar(b);
                // The right operand needs own + 1, so a-(b-c) keeps its brackets while (a-b)-c
                // does not.
                Write(b.Right, own + 1);
            }
            else if (e is UnaryMinus)
            {
                text += "-";
                // Minus needs level 2: "-(a*b)", but "-x".
                Write(((UnaryMinus)e).Argument, 2);
            }
            else if (e is Fact)
            {
                // A factorial argument must be an atom: "(a+b)!".
                Write(((Fact)e).Argument, 3);
                text += "!";
            }
            else if (e is BinaryMathExpression)
            {
                var b = (BinaryMathExpression)e;
                // Creates a node of the same runtime type through its two-argument constructor,
                // over new text expressions. A power's base is written at level 3, so a base a+b
                // appears as "(a+b)" inside its text.
                InsertPart(text.Length, (IMathExpression)Activator.CreateInstance(e.GetType(), Part(b.Left, e is Pow ? 3 : 0), Part(b.Right, 0)));
            }
            else if (e is UnaryMathExpression)
                InsertPart(text.Length, (IMathExpression)Activator.CreateInstance(e.GetType(), Part(((UnaryMathExpression)e).Argument, 0)));
            else
                text += e.ToString();
            if (own < level)
                text += ")";
        }

        private static TextExpression Part(IMathExpression e, int level)
        {
            var t = new TextExpression();
            t.Write(e, level);
            return t;
        }
    }
}
