/*
 * Maps XNA keyboard keys and typed characters to the token kinds the renderer's input understands:
 * digits from the top row or the numpad, the four arithmetic operators and their expression types,
 * variables, constants, decimal points, brackets and the factorial mark.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using xFunc.Maths.Expressions;

namespace xFunc.Maths.Renderer
{
    internal static class InputHelper
    {
        public static bool IsDigit(Keys key)
        {
            return (key >= Keys.D0 && key <= Keys.D9) || (key >= Keys.NumPad0 && key <= Keys.NumPad9);
        }

        /// <summary>
        /// Works by offset from the first key of each contiguous range, so NumPad7 minus NumPad0
        /// gives 7. Keys outside both ranges give null.
        /// </summary>
        public static int? GetNumber(Keys key)
        {
            int k = (int)key;
            if (k >= (int)Keys.D0 && k <= (int)Keys.D9)
                return k - (int)Keys.D0;
            if (k >= (int)Keys.NumPad0 && k <= (int)Keys.NumPad9)
                return k - (int)Keys.NumPad0;
            return null;
        }

        /// <summary>
        /// Only Add, Sub, Mul and Div have a character. Any other binary type, such as Pow, throws
        /// InvalidOperationException.
        /// </summary>
        public static char GetOperatorChar(BinaryMathExpression binary)
        {
            if (binary is Add)
                return '+';
            if (binary is Sub)
                return '-';
            if (binary is Mul)
                return '*';
            if (binary is Div)
                return '/';
            throw new InvalidOperationException();
        }

        public static bool IsOperator(char c)
        {
            switch (c)
            {
                case '+':
                case '-':
                case '*':
                case '/':
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsVariable(char c)
        {
            // Only these four letters count as variables.
            return c == 'x' || c == 'y' || c == 'u' || c == 'v';
        }

        public static bool IsNumber(char c)
        {
            // char.IsNumber accepts any Unicode numeric character, such as '½', not only '0' to
            // '9'.
            return char.IsNumber(c);
        }

        public static bool IsDecimalPoint(char c)
        {
            return c == '.';
        }

        public static bool IsConstant(char c)
        {
            return c == 'π' || c == 'e';
        }

        public static bool IsBracket(char c)
        {
            return c == '(' || c == ')';
        }

        public static bool IsFact(char c)
        {
            return c == '!';
        }
    }
}
