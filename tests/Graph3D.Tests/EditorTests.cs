/*
 * Tests the formula editor by driving it the way the function screen does: every key goes to
 * whatever text InputExtensions reports as focused, so after a sine, fraction or root is inserted
 * the following keys land inside it, and CursorRight leaves it again. Each test checks the
 * editor's flat text, its validation, and whether the formula it prints evaluates like a direct
 * calculation at x = 0.7, y = 1.3.
 */
using System;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Renderer;
using Xunit;

namespace Graph3D.Tests
{
    /// <summary>The formula editor as the function screen drives it: keys go to the focused text.</summary>
    public class EditorTests
    {
        private static TextExpression Focused
        {
            get { return InputExtensions.GetFocusedExpression().AsText(); }
        }

        /// <summary>
        /// Focused is read again for every character, so keys typed after an insert that moves the
        /// focus go into the new slot.
        /// </summary>
        private static void Type(string keys)
        {
            foreach (char c in keys)
                Focused.Insert(c);
        }

        private static double Value(string formula)
        {
            var p = new ExpressionParameters(AngleMeasurement.Radian);
            p.Parameters["x"] = 0.7;
            p.Parameters["y"] = 1.3;
            return new MathParser().Parse(formula).Calculate(p);
        }

        [Fact]
        public void TypedFormulaValidatesUntilItIsCutShort()
        {
            var t = new TextExpression();
            t.Focus();
            Type("2");
            Focused.InsertSin();
            Type("x");
            InputExtensions.CursorRight();
            Type("+π");
            Focused.InsertExponent("2");

            // Each embedded part counts as one $ in Text, first the sine and then π raised to 2,
            // so the expected value is 2 sin 0.7 + π².
            Assert.Equal("2$+$", t.Text);
            Assert.True(t.Validate());
            Assert.Equal(2 * Math.Sin(0.7) + Math.PI * Math.PI, Value(t.ToString()), 12);

            // Removing the last element leaves a trailing plus, which no longer validates.
            t.Remove(false);
            Assert.Equal("2$+", t.Text);
            Assert.False(t.Validate());
        }

        [Fact]
        public void CursorEntersAndLeavesFractionAndRoot()
        {
            var t = new TextExpression();
            t.Focus();
            Focused.InsertDiv();
            Type("1");
            // The fraction is entered numerator first: 1, step to the denominator, 4, then step
            // out. The root is entered index first: 3, then the radicand 8.
            InputExtensions.CursorRight();
            Type("4");
            InputExtensions.CursorRight();
            Type("+");
            Focused.InsertRoot();
            Assert.True(Focused.IsChildOfExponent());
            Type("3");
            InputExtensions.CursorRight();
            Type("8");
            InputExtensions.CursorRight();

            Assert.Same(t, Focused);
            // The top level now holds three elements (fraction, plus, root), so the cursor sits at
            // 3, and 1/4 + ∛8 = 0.25 + 2 = 2.25.
            Assert.Equal(3, t.GetCursorIndex());
            Assert.Equal(2.25, Value(t.ToString()), 12);

            // Stepping left from the end goes back into the root's radicand, and the root becomes
            // the current expression.
            InputExtensions.CursorLeft();
            Assert.Same(((Root)t.GetExpression(2)).Right, Focused);
            Assert.Same(t.GetExpression(2), t.CurrentExpression);
        }

        [Fact]
        public void ParsedFormulaSurvivesTheEditor()
        {
            var parser = new MathParser();
            // Each formula is parsed, turned into editor form, and must validate and print text
            // with the same value. The assertion message shows that text.
            foreach (var s in new[] { "(x/2)^2-(y/2)^2", "sin(2*Pi*x)*e^(-0.5*x*cos(y))/5", "-x*(y-1)+3!",
                "sqrt(x^2+y^2)-abs(x-y)", "root(3,x+8)*log(2,y)+tanh(sin(x)/cos(y))" })
            {
                var t = parser.Parse(s).ToTextExpression();
                Assert.True(t.Validate(), t.ToString());
                Assert.Equal(Value(s), Value(t.ToString()), 12);
            }
        }
    }
}
