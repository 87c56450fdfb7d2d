/*
 * Pairs a property name and value with a dictionary of setters keyed by property name. The indexer
 * reads null for a missing setter, and writing it adds or replaces an entry.
 */
namespace WPFLight.Styles
{
    using System.Collections.Generic;

    /// <summary>
    /// Setters that apply while a control's property equals a value.
    /// </summary>
    public class Trigger
    {
        public Trigger(string property, object value)
        {
            Property = property;
            Value = value;
        }

        internal string Property { get; }

        internal object Value { get; }

        internal Dictionary<string, object> Setters { get; } = new Dictionary<string, object>();

        public object this[string property]
        {
            get => Setters.TryGetValue(property, out var value) ? value : null;
            set => Setters[property] = value;
        }

        internal Trigger Copy()
        {
            // The copy gets its own dictionary holding the same keys and the same value
            // references, so later changes to either dictionary do not affect the other.
            var copy = new Trigger(Property, Value);
            foreach (var pair in Setters)
                copy.Setters[pair.Key] = pair.Value;
            return copy;
        }
    }
}
