// Stand-in for the outside maths library's core: a named variable; the constants π and e are the variables "π" and "e".
using System;
using System.Collections.Generic;

namespace xFunc.Maths.Expressions
{
    public class Variable : IMathExpression
    {
        public Variable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IMathExpression Parent { get; set; }

        public static explicit operator Variable(string name)
        {
            return new Variable(name);
        }

        /// <summary>A parameter of that name, else the built-in constants π and e.</summary>
        public double Calculate(ExpressionParameters parameters)
        {
            if (parameters.Parameters.TryGetValue(Name, out double value))
                return value;
            if (Name == "π")
                return Math.PI;
            if (Name == "e")
                return Math.E;
            throw new KeyNotFoundException("No value for the variable " + Name);
        }

        public IMathExpression Differentiate(Variable variable)
        {
            return new Number(Name == variable.Name ? 1 : 0);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
