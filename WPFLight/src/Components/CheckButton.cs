namespace WPFLight.Components
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A button that a tap toggles; CheckedChanged is raised only on a change.
    /// </summary>
    public class CheckButton : Button
    {
        private bool isChecked;
        private Color? checkedBackground, checkedForeground;

        public CheckButton(Game game, Control parent, SpriteFont font)
            : base(game, parent, font)
        {
        }

        public event EventHandler CheckedChanged;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    ApplyStyle();
                    OnCheckedChanged();
                }
            }
        }

        /// <summary>
        /// Used while checked, once set; otherwise Background stays (a style trigger may change it).
        /// </summary>
        public Color CheckedBackground
        {
            get => checkedBackground ?? Background;
            set => checkedBackground = value;
        }

        public Color CheckedForeground
        {
            get => checkedForeground ?? Foreground;
            set => checkedForeground = value;
        }

        protected override Color CurrentBackground => IsChecked ? CheckedBackground : Background;

        protected override Color CurrentForeground => IsChecked ? CheckedForeground : Foreground;

        protected virtual void OnCheckedChanged()
        {
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The effect of a tap on the checked state.
        /// </summary>
        protected virtual void Toggle()
        {
            IsChecked = !IsChecked;
        }

        protected override void OnClick()
        {
            Toggle();
            base.OnClick();
        }
    }
}
