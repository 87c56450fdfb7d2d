// Stand-in for the outside maths library's core: the expression tree's common interface.
namespace xFunc.Maths.Expressions
{
    public interface IMathExpression
    {
        /// <summary>The enclosing node; null at the top.</summary>
        IMathExpression Parent { get; set; }

        /// <summary>Evaluates the tree with the given variables and angle unit; does not change it.</summary>
        double Calculate(ExpressionParameters parameters);

        /// <summary>The partial derivative with respect to the variable, as a new tree.</summary>
        IMathExpression Differentiate(Variable variable);
    }
}
