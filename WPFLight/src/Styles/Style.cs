namespace WPFLight.Styles
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Property values (by property name) and triggers applied to the controls that use the style.
    /// </summary>
    public class Style
    {
        public Style()
        {
        }

        /// <summary>
        /// Copies the setters and triggers of the parent as they are now.
        /// </summary>
        public Style(Style basedOn)
        {
            foreach (var pair in basedOn.Setters)
                Setters[pair.Key] = pair.Value;
            Triggers.AddRange(basedOn.Triggers.Select(t => t.Copy()));
        }

        internal Dictionary<string, object> Setters { get; } = new Dictionary<string, object>();

        public List<Trigger> Triggers { get; } = new List<Trigger>();

        public object this[string property]
        {
            get => Setters.TryGetValue(property, out var value) ? value : null;
            set => Setters[property] = value;
        }

        /// <summary>
        /// The trigger for the property and value, created when absent.
        /// </summary>
        public Trigger this[string property, object value] => GetTrigger(property, value);

        public Trigger GetTrigger(string property, object value)
        {
            var trigger = Triggers.FirstOrDefault(t => t.Property == property && Equals(t.Value, value));
            if (trigger == null)
            {
                trigger = new Trigger(property, value);
                Triggers.Add(trigger);
            }
            return trigger;
        }
    }
}
