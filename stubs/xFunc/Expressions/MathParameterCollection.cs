// Stand-in for the outside maths library's core: the variable values of an evaluation, by name.
using System.Collections.Generic;

namespace xFunc.Maths.Expressions
{
    public class MathParameterCollection
    {
        private readonly Dictionary<string, MathParameter> items = new Dictionary<string, MathParameter>();

        /// <summary>Keeps the object itself, so later changes of its Value are seen.</summary>
        public void Add(MathParameter parameter)
        {
            items.Add(parameter.Name, parameter);
        }

        /// <summary>Reads a value; setting one updates the stored parameter in place, or adds it.</summary>
        public double this[string name]
        {
            get { return items[name].Value; }
            set
            {
                if (items.TryGetValue(name, out MathParameter p))
                    p.Value = value;
                else
                    Add(new MathParameter(name, value));
            }
        }

        internal bool TryGetValue(string name, out double value)
        {
            bool found = items.TryGetValue(name, out MathParameter p);
            value = found ? p.Value : 0;
            return found;
        }
    }
}
