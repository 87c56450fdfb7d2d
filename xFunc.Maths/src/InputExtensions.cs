/*
 * Tracks cursor and focus state for editing a math expression tree, keeping it in static fields
 * shared by all expressions. Each expression has a cursor index and a previous index, both stored
 * in dictionaries keyed by the expression. The single focused expression is always a
 * Renderer.TextExpression, because Focus and FocusParent are the only places that set it and both
 * assign only text nodes. CursorLeft and CursorRight move the index inside that text, step between
 * the operands of a binary node, or climb back to the enclosing text. Focus picks which operand to
 * enter by comparing the parent's previous and current index. Validate walks the same tree and
 * parses text nodes with a shared MathParser.
 */
using System;
using System.Collections.Generic;
using xFunc.Maths.Expressions;

namespace xFunc.Maths
{
    public static class InputExtensions
    {
        public static event EventHandler CursorIndexChanged;

        /// <summary>
        /// Written only by SetCursorPos and read only through GetCursorPosX and GetCursorPosY.
        /// </summary>
        private static int CursorPosX = 0;
        private static int CursorPosY = 0;

        /// <summary>
        /// Shared by every Validate call and used only to test whether a text node's string parses.
        /// </summary>
        static MathParser testParser = new MathParser();
        /// <summary>
        /// Current cursor index per expression. An expression with no entry reads as 0 in
        /// GetCursorIndex.
        /// </summary>
        static Dictionary<IMathExpression, int> cursorIndexes = new Dictionary<IMathExpression, int>();
        /// <summary>
        /// Holds the index an expression had before its last accepted SetCursorIndex; a missing
        /// entry reads as -1. IsIndexFromLeft and IsIndexFromRight compare it with the current
        /// index, and Focus uses that comparison to choose a binary operand.
        /// </summary>
        static Dictionary<IMathExpression, int> lastIndexes = new Dictionary<IMathExpression, int>();
        /// <summary>
        /// Stays null until the first Focus reaches a text node; GetFocusedExpression and IsFocused
        /// read it.
        /// </summary>
        static IMathExpression focusedExpression;

        static InputExtensions()
        {
            lastIndexes = new Dictionary<IMathExpression, int>();
            cursorIndexes = new Dictionary<IMathExpression, int>();
        }

        /// <summary>
        /// Removes both entries, so the expression reads again as cursor 0 and previous index -1.
        /// The focused expression is left unchanged.
        /// </summary>
        public static void Reset(this IMathExpression exp)
        {
            lastIndexes.Remove(exp);
            cursorIndexes.Remove(exp);
        }

        public static bool IsFirstIndex(this IMathExpression exp)
        {
            return exp.GetCursorIndex() == 0;
        }

        /// <summary>
        /// Only a text node whose cursor equals its Text.Length counts as at the end; for "12" that
        /// means cursor 2. Any other expression always returns false.
        /// </summary>
        public static bool IsLastIndex(this IMathExpression exp)
        {
            return exp is Renderer.TextExpression && ((Renderer.TextExpression)exp).Text.Length == exp.GetCursorIndex();
        }
        
        /// <summary>
        /// A negative index is ignored, and so is an index past the text length for a text node;
        /// non-text nodes have no upper bound. An accepted index first copies the old cursor into
        /// the previous index, so moving "ab" from 0 to 1 leaves previous 0 and cursor 1. A
        /// rejected index changes neither value.
        /// </summary>
        public static void SetCursorIndex(this IMathExpression exp, int index)
        {
            Renderer.TextExpression text = exp as Renderer.TextExpression;
            if (index >= 0 && (text == null || (index <= text.Text.Length)))
            {
                exp.SetLastIndex(exp.GetCursorIndex());
                cursorIndexes[exp] = index;
            }
        }

        /// <summary>
        /// Goes through SetCursorIndex bounds checks, so at the end of a text the call does
        /// nothing.
        /// </summary>
        public static void IncrementIndex(this IMathExpression exp)
        {
            exp.SetCursorIndex(exp.GetCursorIndex() + 1);
        }

        /// <summary>
        /// At index 0 the target of -1 is rejected, so nothing changes.
        /// </summary>
        public static void DecrementIndex(this IMathExpression exp)
        {
            exp.SetCursorIndex(exp.GetCursorIndex() - 1);
        }

        public static bool IsLeftNode(this IMathExpression exp)
        {
            // The == on interface-typed operands compares references.
            return exp.Parent is BinaryMathExpression && ((BinaryMathExpression)exp.Parent).Left == exp;
        }

        public static bool IsRightNode(this IMathExpression exp)
        {
            return exp.Parent is BinaryMathExpression && ((BinaryMathExpression)exp.Parent).Right == exp;
        }

        /// <summary>
        /// Does nothing when nothing is focused. Inside the text it steps back one position and
        /// then focuses whatever CurrentExpression returns, if anything.
        /// </summary>
        public static void CursorLeft()
        {
            IMathExpression current = GetFocusedExpression();
            if (current != null)
            {
                int index = current.GetCursorIndex();

                if (index > 0)
                {
                    current.DecrementIndex();
                    Renderer.TextExpression text = current as Renderer.TextExpression;
                    if (text != null)
                    {
                        IMathExpression currentExp = text.CurrentExpression;
                        if (currentExp != null)
                            currentExp.Focus();
                    } 
                } else if (index == 0)
                {
                    // A right operand moves to its sibling; Focus on that sibling descends to a
                    // text node.
                    if (current.IsRightNode())
                        ((BinaryMathExpression)current.Parent).Left.Focus();
                    else
                    {
                        // FocusParent climbs to the nearest text ancestor, or leaves focus
                        // unchanged if there is none, so focused is never null here.
                        current.FocusParent();

                        IMathExpression focused = GetFocusedExpression();
                        // Sets the previous index one below the cursor. For cursor 3 that gives
                        // previous 2, so IsIndexFromLeft reports true for this node afterwards.
                        focused.SetLastIndex(focused.GetCursorIndex() - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when nothing is focused. Before the end of a text, an embedded
        /// CurrentExpression takes focus instead of the index moving. At the end, a left operand
        /// passes focus to its right sibling. Otherwise focus climbs to the enclosing text, and
        /// that text's cursor steps past the embedded expression.
        /// </summary>
        public static void CursorRight()
        {
            IMathExpression current = GetFocusedExpression();
            if (current != null)
            {
                if (!current.IsLastIndex())
                {
                    if (current is Renderer.TextExpression)
                    {
                        IMathExpression currentExp = ((Renderer.TextExpression)current).CurrentExpression;
                        if (currentExp != null)
                            currentExp.Focus();
                        else
                            current.IncrementIndex();
                    }
                    else
                        current.IncrementIndex();
                }
                else
                {
                    if (current.IsLeftNode())
                        ((BinaryMathExpression)current.Parent).Right.Focus();
                    else
                    {
                        current.FocusParent();

                        GetFocusedExpression().IncrementIndex();
                    }
                }
            }
        }

        /// <summary>
        /// Skips unary and binary ancestors until the first text ancestor, which becomes focused.
        /// If the chain ends or reaches another node type, focus stays where it was.
        /// </summary>
        static void FocusParent(this IMathExpression exp)
        {
            if (exp.Parent != null)
            {
                if (exp.Parent is Renderer.TextExpression)
                    focusedExpression = exp.Parent;
                else if (exp.Parent is UnaryMathExpression)
                    exp.Parent.FocusParent();
                else if (exp.Parent is BinaryMathExpression)
                {
                    exp.Parent.FocusParent();
                }
            }
        }

        /// <summary>
        /// True when the last accepted move raised the index: previous 2 and cursor 3 is from the
        /// left. With no history (previous -1, cursor 0) it is also true.
        /// </summary>
        public static bool IsIndexFromLeft(this IMathExpression exp)
        {
            return exp.GetLastIndex() < exp.GetCursorIndex();
        }

        public static bool IsIndexFromRight(this IMathExpression exp)
        {
            return exp.GetCursorIndex() < exp.GetLastIndex();
        }

        /// <summary>
        /// Checks only direct children: a unary's argument, or either operand of a Root or Log,
        /// against the focused expression.
        /// </summary>
        public static bool IsChildFocused(this IMathExpression exp)
        {
            return exp is UnaryMathExpression && ((UnaryMathExpression)exp).Argument.IsFocused() ||
                (exp is Root || exp is Log) && (((BinaryMathExpression)exp).Left.IsFocused() || ((BinaryMathExpression)exp).Right.IsFocused());
        }

        /// <summary>
        /// Descends until a text node takes focus; numbers and variables leave focus unchanged. A
        /// binary node enters its Left operand when its parent's index last moved rightward, and
        /// its Right operand otherwise. A binary node with a null Parent reaches a dictionary
        /// lookup on a null key, which throws ArgumentNullException.
        /// </summary>
        public static void Focus(this IMathExpression exp)
        {
            if (exp is UnaryMathExpression)
                ((UnaryMathExpression)exp).Argument.Focus();
            else if (exp is BinaryMathExpression)
            {
                if (exp.Parent.IsIndexFromLeft())
                    ((BinaryMathExpression)exp).Left.Focus();
                else
                    ((BinaryMathExpression)exp).Right.Focus();
            }
            else if (exp is Renderer.TextExpression)
                focusedExpression = exp;
        }

        public static int GetCursorIndex(this IMathExpression exp)
        {
            if (!cursorIndexes.ContainsKey(exp))
                return 0;
            else
                return cursorIndexes[exp];
        }

        /// <summary>
        /// -1 is below any accepted cursor, so an untouched expression reads as entered from the
        /// left.
        /// </summary>
        public static int GetLastIndex(this IMathExpression exp)
        {
            if (!lastIndexes.ContainsKey(exp))
                return -1;
            else
                return lastIndexes[exp];
        }

        /// <summary>
        /// The return value is the assigned index, which callers ignore. Only SetCursorIndex and
        /// CursorLeft write previous indexes.
        /// </summary>
        static int SetLastIndex(this IMathExpression exp, int index)
        {
            return lastIndexes[exp] = index;
        }

        public static bool IsFocused(this IMathExpression exp)
        {
            // The null check means a null argument never counts as focused, even before anything
            // has been focused.
            return focusedExpression != null && focusedExpression == exp;
        }

        public static IMathExpression GetFocusedExpression()
        {
            return focusedExpression;
        }

        /// <summary>
        /// A text node is returned as the same instance; any other expression gets a new
        /// TextExpression wrapper on each call.
        /// </summary>
        public static Renderer.TextExpression ToTextExpression(this IMathExpression exp)
        {
            if (exp == null)
                throw new ArgumentNullException("exp");
            
            Renderer.TextExpression textExpression = exp as Renderer.TextExpression;
            if (textExpression == null)
                textExpression = new Renderer.TextExpression(exp);

            return textExpression;
        }

        /// <summary>
        /// Determines whether specified expression is child of exponent root or child of exponent root in division.
        /// </summary>
        /// <param name="exp">The expression to determine.</param>
        /// <returns><c>true</c> if specified expression is child of exponent root or child of exponent root in division; otherwise <c>false</c>.</returns>
        public static bool IsChildOfExponent(this IMathExpression exp)
        {
            if (exp != null && exp.Parent != null)
            {
                // Climbs one parent per call and ends at a node with no parent, which yields
                // false.
                if (exp.Parent is Pow && exp.IsRightNode() || exp.Parent is Root && exp.IsLeftNode() || exp.Parent.IsChildOfExponent())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether specified expression is type of <see cref="BinaryMathExpression"/>.
        /// </summary>
        /// <param name="exp">The expression to determine.</param>
        /// <returns><c>true</c> if specified expression is type of <see cref="BinaryMathExpression"/>; otherwise <c>false</c>.</returns>
        public static bool IsBinary(this IMathExpression exp)
        {
            return exp is BinaryMathExpression;
        }

        /// <summary>
        /// Determines whether specified expression is type of <see cref="UnaryMathExpression"/>.
        /// </summary>
        /// <param name="exp">The expression to determine.</param>
        /// <returns><c>true</c> if specified expression is type of <see cref="UnaryMathExpression"/>; otherwise <c>false</c>.</returns>
        public static bool IsUnary(this IMathExpression exp)
        {
            return exp is UnaryMathExpression;
        }

        public static bool IsVariable(this IMathExpression exp)
        {
            return exp is Variable;
        }

        public static bool IsNumber(this IMathExpression exp)
        {
            return exp is Number;
        }

        /// <summary>
        /// The As* helpers return null on a type mismatch, so Validate checks the matching Is*
        /// first.
        /// </summary>
        public static BinaryMathExpression AsBinary(this IMathExpression exp)
        {
            return exp as BinaryMathExpression;
        }

        public static UnaryMathExpression AsUnary(this IMathExpression exp)
        {
            return exp as UnaryMathExpression;
        }

        public static Number AsNumber(this IMathExpression exp)
        {
            return exp as Number;
        }

        public static Variable AsVariable(this IMathExpression exp)
        {
            return exp as Variable;
        }

        public static Renderer.TextExpression AsText(this IMathExpression exp)
        {
            return exp as Renderer.TextExpression;
        }

        /// <summary>
        /// Validates each node from the leaves up and stores each node's result with SetValidState.
        /// Because &amp;&amp; short-circuits, a failing left operand leaves the right subtree
        /// unvisited, and its stored state is not updated. Numbers and variables are always valid.
        /// Empty text and node types not matched here stay false.
        /// </summary>
        public static bool Validate(this IMathExpression exp)
        {
            if (exp == null)
                throw new ArgumentNullException("exp");

            bool valid = false;
            if (exp.IsBinary())
            {
                var bin = exp.AsBinary();
                valid = bin.Left.Validate() && bin.Right.Validate();
            }
            else if (exp.IsUnary())
            {
                var un = exp.AsUnary();
                valid = un.Argument.Validate();
            }
            else if (exp.IsVariable())
                valid = true;
            else if (exp.IsNumber())
                valid = true;
            else if (exp is Renderer.TextExpression)
            {
                var t = exp.AsText();
                if (!t.IsEmpty())
                {
                    try
                    {
                        // Parse exceptions are caught below; the message goes to the console and
                        // the node stays invalid.
                        valid = testParser.Parse(t.ToString()) != null;
                    } catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                } 
            }
            exp.SetValidState(valid);
            return valid;
        }

        /// <summary>
        /// Both coordinates are stored before the event fires, so handlers read the new pair. The
        /// event has a null sender because the class is static. It fires on every call, even when
        /// the values are unchanged, and is skipped only when there are no subscribers.
        /// </summary>
        public static void SetCursorPos(int x, int y)
        {
            CursorPosX = x;
            CursorPosY = y;

            if (CursorIndexChanged != null)
                CursorIndexChanged(null, EventArgs.Empty);
        }

        public static int GetCursorPosX()
        {
            return CursorPosX;
        }

        public static int GetCursorPosY()
        {
            return CursorPosY;
        }

    }
}
