// Stand-in for the outside maths library's core: a named variable value.
namespace xFunc.Maths.Expressions
{
    public class MathParameter
    {
        public MathParameter(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public double Value { get; set; }
    }
}
