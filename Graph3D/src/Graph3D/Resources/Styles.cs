/*
 * Builds five shared Style objects once, in the static constructor, as property-name/value pairs
 * plus IsChecked triggers that swap colors when a toggle is checked. DefaultToggleStyle is built
 * from DefaultButtonStyle, and RangeToggleStyle from DefaultToggleStyle, so the constructor must
 * create them in this order.
 */
namespace Graph3D.Resources {
    using Microsoft.Xna.Framework;
    using WPFLight;
    using WPFLight.Components;
    using WPFLight.Styles;

    public static class Styles {

        #region Menu

        private const float MODE_FONT_SCALE = 0.34f;
        private static readonly Color MODE_BACKGROUND = new Color(107, 190, 16);
        private static readonly Color MODE_FOREGROUND = Color.White;
        private static readonly Color MODE_CHECKEDBACKGROUND = new Color(163, 240, 77);
        private static readonly Color MODE_CHECKEDFOREGROUND = Color.Black;

        /// <summary>
        /// Margin of 2 shared by DefaultButtonStyle, ModeStyle and ToggleGreenStyle.
        /// </summary>
        private static readonly Thickness THICKNESS = new Thickness(2);

        public static Style DefaultButtonStyle { get; private set; }
        public static Style DefaultToggleStyle { get; private set; }
        public static Style RangeToggleStyle { get; private set; }
        public static Style ModeStyle { get; private set; }
        public static Style ToggleGreenStyle { get; private set; }

        static Styles() {
            DefaultButtonStyle = new Style();
            DefaultButtonStyle["FontScale"] = 0.36f;
            DefaultButtonStyle["Background"] = Color.Gray * 0.8f;
            DefaultButtonStyle["Foreground"] = Color.White;
            DefaultButtonStyle["Margin"] = THICKNESS;
            DefaultButtonStyle["Alpha"] = 1f;

            // Passing DefaultButtonStyle to the constructor bases this style on it; only the
            // border and the checked trigger are added here.
            DefaultToggleStyle = new Style(DefaultButtonStyle);
            DefaultToggleStyle["BorderThickness"] = new Thickness(0);
            // Values in this trigger apply while IsChecked is true, in place of the plain
            // Background and Foreground.
            var def = new Trigger("IsChecked", true);
            def["Background"] = new Color(0.7f, 0.7f, 0.7f) * 0.8f;
            def["Foreground"] = new Color(0.2f, 0.2f, 0.2f);
            DefaultToggleStyle.Triggers.Add(def);

            RangeToggleStyle = new Style(DefaultToggleStyle);
            // Looks up the IsChecked trigger through GetTrigger rather than adding a new one, and
            // changes only its checked colors.
            RangeToggleStyle.GetTrigger("IsChecked", true)["Background"] = Color.OrangeRed * 0.8f;
            RangeToggleStyle.GetTrigger("IsChecked", true)["Foreground"] = Color.White;

            ModeStyle = new Style();
            ModeStyle["Background"] = MODE_BACKGROUND;
            ModeStyle["Foreground"] = MODE_FOREGROUND;
            ModeStyle["Margin"] = THICKNESS;
            ModeStyle["BorderThickness"] = new Thickness();
            ModeStyle["BorderColor"] = Color.White;
            // The two-argument indexer reaches the IsChecked = true trigger, another way to write
            // what DefaultToggleStyle does with an explicit Trigger.
            ModeStyle["IsChecked", true]["Background"] = MODE_CHECKEDBACKGROUND;
            ModeStyle["IsChecked", true]["Foreground"] = MODE_CHECKEDFOREGROUND;
            // When unchecked the border is an empty Thickness; when checked it becomes 2 on a
            // single side.
            ModeStyle["IsChecked", true]["BorderThickness"] = new Thickness(0, 2, 0, 0);

            ToggleGreenStyle = new Style();
            ToggleGreenStyle["Background"] = Color.White * 0.45f;
            ToggleGreenStyle["BorderColor"] = Color.White * 0.65f;
            ToggleGreenStyle["Foreground"] = Color.White;
            ToggleGreenStyle["Margin"] = THICKNESS;
            ToggleGreenStyle["BorderThickness"] = new Thickness(1);
            ToggleGreenStyle["IsChecked", true]["Background"] = Color.DarkGreen * 0.8f;
            ToggleGreenStyle["IsChecked", true]["BorderColor"] = Color.White * 0.75f;
            ToggleGreenStyle["IsChecked", true]["Foreground"] = Color.White;
        }

        #endregion

    }
}
