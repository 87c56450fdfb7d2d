// Stand-in for the outside maths library's core: the base of the two-operand nodes.
namespace xFunc.Maths.Expressions
{
    public abstract class BinaryMathExpression : IMathExpression
    {
        private IMathExpression left;
        private IMathExpression right;

        protected BinaryMathExpression(IMathExpression left, IMathExpression right)
        {
            Left = left;
            Right = right;
        }

        public IMathExpression Left
        {
            get { return left; }
            set { left = value; value?.Parent = this; }
        }

        public IMathExpression Right
        {
            get { return right; }
            set { right = value; value?.Parent = this; }
        }

        public IMathExpression Parent { get; set; }

        public abstract double Calculate(ExpressionParameters parameters);

        public IMathExpression Differentiate(Variable variable)
        {
            return Ex.Contains(this, variable.Name) ? Derive(variable) : new Number(0);
        }

        /// <summary>The derivative built from clones, never from this tree's own nodes.</summary>
        internal abstract IMathExpression Derive(Variable v);

        /// <summary>A new node of the same kind over the given operands.</summary>
        internal abstract BinaryMathExpression Create(IMathExpression left, IMathExpression right);
    }
}
