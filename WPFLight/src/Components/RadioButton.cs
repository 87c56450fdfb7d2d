/*
 * Every RadioButton is kept in a static list of weak references. When a button becomes checked
 * with a non-empty GroupName, it unchecks the living others that share that GroupName and Game,
 * then lets CheckButton carry on.
 */
namespace WPFLight.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A check button that, once checked, unchecks the others of its GroupName in its game; a tap checks it, or with
    /// Uncheckable also unchecks it.
    /// </summary>
    public class RadioButton : CheckButton
    {
        /// <summary>
        /// Weak references let buttons be collected. Dead entries are removed each time a
        /// RadioButton is constructed.
        /// </summary>
        private static readonly List<WeakReference<RadioButton>> All = new List<WeakReference<RadioButton>>();

        public RadioButton(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
            lock (All)
            {
                All.RemoveAll(r => !r.TryGetTarget(out _));
                All.Add(new WeakReference<RadioButton>(this));
            }
        }

        public string GroupName { get; set; }

        public bool Uncheckable { get; set; }

        protected override void Toggle()
        {
            // A tap on a checked button leaves it checked, unless Uncheckable is set.
            if (!IsChecked)
                IsChecked = true;
            else if (Uncheckable)
                IsChecked = false;
        }

        protected override void OnCheckedChanged()
        {
            if (IsChecked && !string.IsNullOrEmpty(GroupName))
            {
                List<RadioButton> group;
                // The group is taken as a snapshot under the lock, and the unchecking runs outside
                // it.
                lock (All)
                    group = All.Select(r => r.TryGetTarget(out var b) ? b : null)
                        .Where(b => b != null && b != this && b.Game == Game && b.GroupName == GroupName).ToList();
                foreach (var other in group)
                    other.IsChecked = false;
            }
            base.OnCheckedChanged();
        }
    }
}
