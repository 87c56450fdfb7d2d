/*
 * Builds the formula editor that sits over the 3D graph. It has a mode bar for graph or calculator
 * mode, the angle unit and options; three formula slots edited in an ExpressionContainer; a
 * generated keypad; a trial panel; and a results overlay. Key presses go through OnClick into
 * whichever expression holds focus. OnSave validates the three slot expressions, builds Function
 * objects from them, and then either hands them to the game and hides or, in calculator mode,
 * shows one number or a value table while the editor slides aside. The slot fields, the checked
 * slot radio and the type field are shared state: SetFunctionType clears the slots,
 * RefreshFunction refills them, and Show reselects a slot so the container edits the current
 * object. The constructor builds only part of the tree, and Initialize must then run AddCalculator
 * and AddOptions before any handler that touches the keypad or the options row can fire.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Graph3D.Components;
using Graph3D.Resources;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using WPFLight;
using WPFLight.Animations;
using WPFLight.Components;
using WPFLight.Styles;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Renderer;
using Button = WPFLight.Components.Button;
using CheckButton = WPFLight.Components.CheckButton;
using Grid = WPFLight.Components.Grid;
using Label = WPFLight.Components.Label;
using Rectangle = WPFLight.Components.Rectangle;
using StackPanel = WPFLight.Components.StackPanel;
using Style = WPFLight.Styles.Style;
using Thickness = WPFLight.Components.Thickness;

#endregion

namespace Graph3D.Screens {
    /// <summary>
    /// Screen drawn over the graph with a 70% black background. It owns all editor state between
    /// visits, and the saved functions stay in FunctionF, FunctionG and FunctionH, so the next Show
    /// can rebuild the editor from them.
    /// </summary>
    public sealed class FunctionScreen : ScreenBase {
        #region Animation state

        /// <summary>
        /// Last fade value written into the layout by Update. It is compared each frame so the
        /// grids are moved and faded only while the animation is running.
        /// </summary>
        private float lastValue = float.NaN;

        #endregion

        #region Functions stuff
        /// <summary>
        /// Each group of BACKGROUND, FOREGROUND and FONT_SCALE values below is a styling entry
        /// looked up by ButtonType in GetBackground, GetForeground, GetFontScale and the
        /// checked-colour methods.
        /// </summary>
        private readonly Color BRACKET_BACKGROUND = new Color(0.3f, 0.3f, 0.3f);
        private readonly Color BRACKET_FOREGROUND = Color.White;
        private const float BRACKET_FONT_SCALE = 0.52f;

        /// <summary>
        /// Integer Color arguments are 0–255 channel values, while float arguments such as 0.3f are
        /// 0–1 fractions, as XNA's Color constructors define them.
        /// </summary>
        private readonly Color MODE_BACKGROUND = new Color(107, 190, 16);
        private readonly Color MODE_FOREGROUND = Color.White;
        private readonly Color MODE_CHECKEDBACKGROUND = new Color(163, 240, 77);
        private readonly Color MODE_CHECKEDFOREGROUND = Color.Black;
        private const float MODE_FONT_SCALE = 0.34f;

        private readonly Color CALCMODE_CHECKEDBACKGROUND = Color.White;
        private readonly Color CALCMODE_CHECKEDFOREGROUND = Color.Black;
        private readonly Color CALCMODE_BACKGROUND = new Color(0.7f, 0.7f, 0.7f);
        private readonly Color CALCMODE_FOREGROUND = Color.Black;
        private const float CALCMODE_FONT_SCALE = 1;

        private const int FUNCTION_LEFT = 20;
        private const int FUNCTION_TOP = 250;
        private const int FUNCTION_COLUMN_SIZE = 6;
        private readonly Color FUNCTION_BACKGROUND = new Color(0.55f, 0.55f, 0.55f);
        private readonly Color FUNCTION_FOREGROUND = Color.White;
        private const float FUNCTION_FONT_SCALE = 0.4f;

        private const int VARIABLE_LEFT = 20;
        private const int VARIABLE_TOP = 250;
        private const int VARIABLE_COLUMN_SIZE = 6;
        private readonly Color VARIABLE_BACKGROUND = new Color(0.55f, 0.55f, 0.55f);
        private readonly Color VARIABLE_FOREGROUND = Color.Black;
        private const float VARIABLE_FONT_SCALE = 0.45f;

        private const int OPERATOR_LEFT = 480;
        private const int OPERATOR_TOP = 180;
        private const int OPERATOR_COLUMN_SIZE = 1;
        private readonly Color OPERATOR_BACKGROUND = new Color(35, 124, 197);
        private readonly Color OPERATOR_FOREGROUND = Color.White;
        private const float OPERATOR_FONT_SCALE = 0.55f;

        private const int NUMBER_LEFT = 560;
        private const int NUMBER_TOP = 180;
        /// <summary>
        /// Width of the number pad. AddCalculator wraps to the next grid row after this many digit
        /// keys.
        /// </summary>
        private const int NUMBER_COLUMN_SIZE = 3;
        private readonly Color NUMBER_BACKGROUND = new Color(0.9f, 0.9f, 0.9f);
        private readonly Color NUMBER_FOREGROUND = new Color(0, 0, 0);
        private const float NUMBER_FONT_SCALE = 0.55f;

        private const int CURSOR_LEFT = 630;
        private const int CURSOR_TOP = 15;
        private const int CURSOR_COLUMN_SIZE = 2;
        private readonly Color CURSOR_BACKGROUND = new Color(0, 162, 232);
        private readonly Color CURSOR_FOREGROUND = Color.White;
        private const float CURSOR_FONT_SCALE = 0.6f;

        private const int CALCULATOR_LEFT = 300;
        private const int CALCULATOR_TOP = 180;
        private const int CALCULATOR_COLUMN_SIZE = 2;
        private readonly Color CALCULATOR_BACKGROUND = Color.Orange;
        private readonly Color CALCULATOR_FOREGROUND = Color.White;
        private const float CALCULATOR_FONT_SCALE = 0.5f;

        private const int BUTTON_HEIGHT = 62;
        private const int BUTTON_WIDTH = 62;
        private const int BUTTON_MARGIN = 8;

        /// <summary>
        /// Slot that Show reselects on each visit. It starts as X in the constructor and is updated
        /// by OnSave only when a save gets past validation.
        /// </summary>
        private SelectedFunction lastSelectedFunction;
        /// <summary>
        /// On-screen editor whose Expression is swapped between the three slot expressions. AC,
        /// Reset and Focus act on whatever it currently holds.
        /// </summary>
        private ExpressionContainer container;

        /// <summary>
        /// One editable expression per slot. RefreshFunction and the Simplify and derivative
        /// handlers replace these references rather than edit them, and OnSave reads these fields,
        /// not container.Expression.
        /// </summary>
        private TextExpression textExpressionX;
        private TextExpression textExpressionY;
        private TextExpression textExpressionZ;
        #endregion


        /// <summary>
        /// Checked per key press, so the toggle affects only functions inserted after it changes.
        /// </summary>
        public bool IsHyperbolic
        {
            // toggleHyp is only created in AddCalculator, so this getter needs Initialize to have
            // run first.
            get { return toggleHyp.IsChecked; }
        }

        /// <summary>
        /// Drives the editor-to-results transition from 0 to 1 and back. It is added to the
        /// screen's Children in the constructor, and Update reads its current value every frame.
        /// </summary>
        private FloatAnimation fadeAnimation;

        #region Result stuff

        /// <summary>
        /// Results overlay holding cmdHideResults, dataGridResults and lblResult. ShowResults and
        /// ShowResult choose which of the last two is visible.
        /// </summary>
        private Grid gridResults;
        private DataGrid dataGridResults;
        private Button cmdHideResults;
        /// <summary>
        /// Uniform 2 px margin given to every keypad key and to several mode-bar buttons.
        /// </summary>
        private readonly Thickness THICKNESS = new Thickness(2f);

        /// <summary>
        /// Options-row actions created in AddOptions. Their handlers rewrite the slot that is
        /// currently checked and point the container at the result.
        /// </summary>
        private Button cmdSimplify;
        private Button cmdDifferentiateX;
        private Button cmdDifferentiateY;
        private CheckButton chkRange;
        #endregion

        #region Old vars 
        /// <summary>
        /// Main editor grid with 8 rows and 11 columns. Rows 0–2 hold the slot radios and the
        /// container, row 3 is a thin spacer, and rows 4–7 hold the keypad. Column 6 is a narrow
        /// gap between the function keys and the operator and number keys.
        /// </summary>
        private Grid gridRoot;
        /// <summary>
        /// Top bar with the same 11 column widths as gridRoot: six full columns, a 0.2-star gap and
        /// four full columns.
        /// </summary>
        private Grid gridMode;
        private StackPanel stackOptions;
        private Label lblResult;
        /// <summary>
        /// Current angle unit. OnSave writes it to Settings and passes it to every Function it
        /// builds.
        /// </summary>
        private AngleMeasurement angleMeasurement;
        /// <summary>
        /// Current function type. SetFunctionType and RefreshFunction write the field directly,
        /// because the Type property has only a private setter.
        /// </summary>
        private FunctionType type;
        /// <summary>
        /// The x and y variable keys. SetFunctionType relabels them u and v for parametric and
        /// spherical input, and because OnClick inserts the first character of the label, the
        /// inserted variable changes with the label.
        /// </summary>
        private Button cmdVariableX;
        private Button cmdVariableY;
        /// <summary>
        /// Read at every trigonometric key press through IsHyperbolic, so checking it changes only
        /// later insertions.
        /// </summary>
        private CheckButton toggleHyp;
        private readonly float TEXT_FONT_SCALE = 0.35f;
        private readonly float LABEL_FONT_SCALE = 0.26f;
        private readonly float CAPTION_FONT_SCALE = 0.33f;
        #endregion
        #region Modus
        private AppMode appMode;
        private RadioButton radioModeCalculate;
        private RadioButton radioModeVisualize;
        /// <summary>
        /// Full-screen veil behind the trial panel. ShowTrialInfo and HideTrialInfo toggle it
        /// together with rcTrialBackground.
        /// </summary>
        private Rectangle rcBackground;
        private Rectangle rcTrialBackground;
        private Label lblTrial;
        private Label lblTrial2;
        private Label lblTrial3;
        private Label lblTrialTitle;

        /// <summary>
        /// Function-type selectors built in AddCalculator. Each Tag holds the FunctionType that
        /// OnCheckedChanged passes to SetFunctionType.
        /// </summary>
        private RadioButton radioCartesian;
        private RadioButton radioParametrical;
        private RadioButton radioSpherical;

        /// <summary>
        /// Angle-unit radios in the CalcMode group. OnAngleMeasurementChanged checks the one that
        /// matches AngleMeasurement.
        /// </summary>
        private RadioButton radioCalcModeDEG;
        private RadioButton radioCalcModeRAD;
        private RadioButton radioCalcModeGRA;

        private CheckButton chkOptions;
        #endregion

        #region Shift (Function selection)

        /// <summary>
        /// Maps each keypad button to its shift group: true means second layer only, false means
        /// first layer only, null means both.
        /// </summary>
        private Dictionary<Button, bool?> shiftButtons = new Dictionary<Button, bool?>();
        private List<Tuple<ButtonType, bool?, byte>> buttonIndexes;
        private bool shift = false;

        /// <summary>
        /// The setter calls OnShiftChanged only on an actual change.
        /// </summary>
        public bool Shift
        {
            get { return shift; }
            private set
            {
                if (shift != value)
                {
                    shift = value;
                    OnShiftChanged(value);
                }
            }
        }

        #endregion

        #region Radio functions

        /// <summary>
        /// Slot selectors in the FunctionName group. SetFunctionType rewrites their captions per
        /// type, and OnSelectedFunctionChanged loads the checked slot into the container.
        /// </summary>
        private RadioButton radiofX;
        private RadioButton radiofY;
        private RadioButton radiofZ;
        /// <summary>
        /// Symbol-font labels attached as Symbol to the second and third slot radios.
        /// SetFunctionType shows them only for spherical input.
        /// </summary>
        private Label lblPhi;
        private Label lblTheta;

        #endregion

        #region Properties
        /// <summary>
        /// Saved functions. For parametric and spherical input F alone carries all three
        /// components, and RefreshFunction takes the type from it. G and H are only filled for
        /// cartesian input.
        /// </summary>
        public Function FunctionF { get; set; }
        public Function FunctionG { get; set; }
        public Function FunctionH { get; set; }

        /// <summary>
        /// OnAppModeChanged checks a mode radio, whose handler writes Mode again. The equality
        /// guard turns that second write into a no-op, which stops the loop.
        /// </summary>
        public AppMode Mode
        {
            get { return appMode; }
            set
            {
                if (value != appMode)
                {
                    appMode = value;
                    OnAppModeChanged();
                }
            }
        }

        /// <summary>
        /// Same loop guard as Mode. OnAngleMeasurementChanged checks a unit radio, and that radio's
        /// handler assigns the value that has just been stored.
        /// </summary>
        public AngleMeasurement AngleMeasurement
        {
            get { return angleMeasurement; }
            set
            {
                if (angleMeasurement != value)
                {
                    angleMeasurement = value;
                    OnAngleMeasurementChanged();
                }
            }
        }

        /// <summary>
        /// Assigning through this setter does not update the UI. SetFunctionType does.
        /// </summary>
        public FunctionType Type
        {
            get { return type; }
            private set
            {
                type = value;
            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Builds the mode bar, editor grid, slot radios, container, trial panel and results
        /// overlay. The keypad, the type selector and the options row come later in Initialize, so
        /// chkOptions must not be toggled before then, because its handler uses stackOptions.
        /// </summary>
        public FunctionScreen(Game game)
            : base(game)
        {
            // 150 ms float animation. ShowResults, ShowResult and HideResults set From and To
            // before each Begin, so the same object runs in both directions.
            fadeAnimation = new FloatAnimation(game, 0f, 1f, TimeSpan.FromMilliseconds(150));
            Children.Add(fadeAnimation);
            DrawOrder = 1;
            // Multiplying a Color by 0.7f scales all four channels, giving the semi-transparent
            // black drawn over the graph.
            Background = Color.Black * 0.7f;

            #region FG

            gridMode = new Grid(game, this);
            gridMode.Margin = new Thickness(2, 2, 0, 0);
            gridMode.Width = ActualWidth - 30;
            gridMode.Height = 50;
            gridMode.RowDefinitions.Add(new RowDefinition(new GridLength(60, GridUnitType.Absolute)));
            gridMode.VerticalAlignment = WPFLight.Components.VerticalAlignment.Top;
            gridMode.HorizontalAlignment = HorizontalAlignment.Left;
            gridMode.Alpha = 0.9f;
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // Gap column. With ten 1-star columns it gets 0.2 / 10.2, about 2%, of the bar's
            // width, the same share as column 6 of gridRoot.
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.2f, GridUnitType.Star)));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridMode.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            Children.Add(gridMode);

            gridRoot = new Grid(game, this);
            // A top margin of 70 px places the editor below gridMode, which has a 2 px margin and
            // a height of 50 px.
            gridRoot.Margin = new Thickness(5f, 70f, 5f, 10f);
            gridRoot.Width = ActualWidth - 30;
            gridRoot.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            gridRoot.HorizontalAlignment = WPFLight.Components.HorizontalAlignment.Left;
            // Three 0.8-star formula rows, a 0.1-star spacer and four 1-star keypad rows add up to
            // 6.5 stars, so each keypad row gets 1 / 6.5, about 15%, of the height.
            gridRoot.RowDefinitions.Add(new RowDefinition(new GridLength(0.8f, GridUnitType.Star)));
            gridRoot.RowDefinitions.Add(new RowDefinition(new GridLength(0.8f, GridUnitType.Star)));
            gridRoot.RowDefinitions.Add(new RowDefinition(new GridLength(0.8f, GridUnitType.Star)));
            gridRoot.RowDefinitions.Add(new RowDefinition(new GridLength(0.1f, GridUnitType.Star)));
            gridRoot.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            gridRoot.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            gridRoot.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            gridRoot.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.2f, GridUnitType.Star)));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            Children.Add(gridRoot);

            // Style that carries only a font scale of 0.36, the same value set directly on the
            // button below.
            var styleXOR = new Style();
            styleXOR["FontScale"] = 0.36f;

            // Shares the AppMode group with radioModeCalculate, and both are placed in columns 0–1
            // of gridMode.
            radioModeVisualize = new RadioButton(game, gridMode, Fonts.Large) { GroupName = "AppMode" };
            radioModeVisualize.Text = "GRAPH";
            radioModeVisualize.HorizontalAlignment = HorizontalAlignment.Stretch;
            radioModeVisualize.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radioModeVisualize.FontScale = 0.36f;
            radioModeVisualize.Background = new Color(0.2f, 0.2f, 0.2f);
            radioModeVisualize.Foreground = Color.White;
            radioModeVisualize.CheckedBackground = Color.DarkRed;
            radioModeVisualize.CheckedForeground = Color.White;
            radioModeVisualize.BorderThickness = new Thickness(0f);
            radioModeVisualize.BorderColor = new Color(1f, 1f, 1f, 0.2f);
            radioModeVisualize.Margin = THICKNESS;
            radioModeVisualize.Width = 110f;
            radioModeVisualize.Style = styleXOR;
            // Both mode radios write Mode on any change, so unchecking one and checking the other
            // lands on the same value. The setter ignores repeats.
            radioModeVisualize.CheckedChanged += (sender, e) => Mode = radioModeVisualize.IsChecked ? AppMode.Visualize : AppMode.Calculate;
            Grid.SetColumn(gridMode, radioModeVisualize, 0);
            Grid.SetColumnSpan(gridMode, radioModeVisualize, 2);
            gridMode.Children.Add(radioModeVisualize);

            radioModeCalculate = new RadioButton(game, gridMode, Fonts.Large) { GroupName = "AppMode" };
            radioModeCalculate.Text = "CALC";
            radioModeCalculate.HorizontalAlignment = HorizontalAlignment.Stretch;
            radioModeCalculate.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radioModeCalculate.FontScale = 0.36f;
            radioModeCalculate.Background = new Color(0.2f, 0.2f, 0.2f);
            radioModeCalculate.Foreground = Color.White;
            radioModeCalculate.CheckedBackground = Color.DarkRed;
            radioModeCalculate.CheckedForeground = Color.White;
            radioModeCalculate.BorderThickness = new Thickness(0f);
            radioModeCalculate.BorderColor = new Color(1f, 1f, 1f, 0.2f);
            // Both mode buttons sit in columns 0 and 1 and are separated only by this 120 px left
            // margin.
            radioModeCalculate.Margin = new Thickness(120, THICKNESS.Top, 0, THICKNESS.Right);
            radioModeCalculate.Width = 110f;
            radioModeCalculate.CheckedChanged += (sender, e) => Mode = radioModeCalculate.IsChecked ? AppMode.Calculate : AppMode.Visualize;
            Grid.SetColumn(gridMode, radioModeCalculate, 0);
            Grid.SetColumnSpan(gridMode, radioModeCalculate, 2);
            gridMode.Children.Add(radioModeCalculate);

            // Spans column 5 and the narrow column 6, so RAD in column 7 and GRA in column 8
            // follow directly after it.
            radioCalcModeDEG = new RadioButton(game, gridMode, Fonts.Large) { GroupName = "CalcMode" };
            radioCalcModeDEG.Text = "DEG";
            radioCalcModeDEG.HorizontalAlignment = HorizontalAlignment.Stretch;
            radioCalcModeDEG.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radioCalcModeDEG.FontScale = 0.3f;
            radioCalcModeDEG.Background = new Color(0.2f, 0.2f, 0.2f);
            radioCalcModeDEG.Foreground = Color.White;
            radioCalcModeDEG.CheckedBackground = Color.DarkBlue;
            radioCalcModeDEG.CheckedForeground = Color.White;
            radioCalcModeDEG.BorderThickness = new Thickness(0f);
            radioCalcModeDEG.Margin = new Thickness(22, 5, 5, 5);
            // Only the newly checked radio sets the angle unit. The unchecked one raises the event
            // too but is ignored.
            radioCalcModeDEG.CheckedChanged += (sender, e) =>
            {
                if (radioCalcModeDEG.IsChecked) AngleMeasurement = AngleMeasurement.Degree;
            };
            // DEG takes two columns while RAD and GRA take one each. Its extra 22 px left margin
            // evens out the wider cell.
            Grid.SetColumn(gridMode, radioCalcModeDEG, 5);
            Grid.SetColumnSpan(gridMode, radioCalcModeDEG, 2);
            gridMode.Children.Add(radioCalcModeDEG);

            radioCalcModeRAD = new RadioButton(game, gridMode, Fonts.Large) { GroupName = "CalcMode" };
            radioCalcModeRAD.Text = "RAD";
            radioCalcModeRAD.HorizontalAlignment = HorizontalAlignment.Stretch;
            radioCalcModeRAD.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radioCalcModeRAD.FontScale = 0.3f;
            radioCalcModeRAD.Background = new Color(0.2f, 0.2f, 0.2f);
            radioCalcModeRAD.Foreground = Color.White;
            radioCalcModeRAD.CheckedBackground = Color.DarkBlue;
            radioCalcModeRAD.CheckedForeground = Color.White;
            radioCalcModeRAD.BorderThickness = new Thickness();
            radioCalcModeRAD.Margin = new Thickness(5f);
            radioCalcModeRAD.CheckedChanged += (sender, e) =>
            {
                if (radioCalcModeRAD.IsChecked) AngleMeasurement = AngleMeasurement.Radian;
            };
            Grid.SetColumn(gridMode, radioCalcModeRAD, 7);
            gridMode.Children.Add(radioCalcModeRAD);

            radioCalcModeGRA = new RadioButton(game, gridMode, Fonts.Large) { GroupName = "CalcMode" };
            radioCalcModeGRA.Text = "GRA";
            radioCalcModeGRA.HorizontalAlignment = HorizontalAlignment.Stretch;
            radioCalcModeGRA.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radioCalcModeGRA.FontScale = 0.3f;
            radioCalcModeGRA.Background = new Color(0.2f, 0.2f, 0.2f);
            radioCalcModeGRA.Foreground = Color.White;
            radioCalcModeGRA.CheckedBackground = Color.DarkBlue;
            radioCalcModeGRA.CheckedForeground = Color.White;
            radioCalcModeGRA.BorderThickness = new Thickness();
            radioCalcModeGRA.Margin = new Thickness(5f);
            radioCalcModeGRA.CheckedChanged += (sender, e) =>
            {
                if (radioCalcModeGRA.IsChecked) AngleMeasurement = AngleMeasurement.Gradian;
            };
            Grid.SetColumn(gridMode, radioCalcModeGRA, 8);
            gridMode.Children.Add(radioCalcModeGRA);

            // Derived from the default toggle style. When checked it adds a 5 px light-grey border
            // and white text, and unchecked it has no border.
            var styleToggle = new Style(Styles.DefaultToggleStyle);
            styleToggle["BorderThickness"] = new Thickness();
            styleToggle["IsChecked", true]["BorderThickness"] = new Thickness(0, 0, 5, 0);
            styleToggle["IsChecked", true]["BorderColor"] = new Color(0.9f, 0.9f, 0.9f);
            styleToggle["IsChecked", true]["Foreground"] = Color.White;

            // OPTIONS toggle spanning the last two columns of gridMode. Its handler opens or
            // closes the options row under the editor.
            chkOptions = new CheckButton(game, gridMode, Fonts.Large);
            chkOptions.Text = "OPTIONS";
            chkOptions.HorizontalAlignment = HorizontalAlignment.Stretch;
            chkOptions.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            chkOptions.FontScale = 0.3f;
            chkOptions.BorderThickness = new Thickness();
            chkOptions.Margin = new Thickness(5, 5, 2, 5);
            chkOptions.Style = styleToggle;
            chkOptions.CheckedChanged += (sender, e) => SetOptionsVisibility(chkOptions.IsChecked);
            Grid.SetColumn(gridMode, chkOptions, 9);
            Grid.SetColumnSpan(gridMode, chkOptions, 2);
            gridMode.Children.Add(chkOptions);
            #endregion

            container = new ExpressionContainer(game, gridRoot);
            container.Margin = new Thickness(28f, 0f, 5f, 0f);
            container.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            container.HorizontalAlignment = WPFLight.Components.HorizontalAlignment.Stretch;
            // All three slot expressions exist from construction onward. SetFunctionType calls
            // Clear on them without a null check.
            textExpressionX = new TextExpression();
            textExpressionY = new TextExpression();
            textExpressionZ = new TextExpression();
            // Slot X is shown first, which matches lastSelectedFunction being set to X at the end
            // of the constructor.
            container.Expression = textExpressionX;

            // The container takes columns 1–8 and rows 0–2, to the right of the slot radios in
            // column 0 and to the left of = and CANCEL in columns 9–10.
            Grid.SetColumn(gridRoot, container, 1);
            Grid.SetColumnSpan(gridRoot, container, 8);
            Grid.SetRow(gridRoot, container, 0);
            Grid.SetRowSpan(gridRoot, container, 3);

            gridRoot.Children.Add(container);

            #region f(x,y)

            // These starting captions are the parametric ones. SetFunctionType overwrites them for
            // whichever type is applied.
            radiofX = new RadioButton(game, gridRoot, Fonts.Large);
            radiofX.GroupName = "FunctionName";
            radiofX.Text = "x(u,v)";
            radiofX.FontScale = CAPTION_FONT_SCALE * 1.1f;
            radiofX.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radiofX.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The negative right margin lets the radio reach 23 px into column 1, where the
            // container leaves a 28 px left margin.
            radiofX.Margin = new Thickness(1, 0, -23, 3);
            radiofX.Background = Color.Gray;
            radiofX.CheckedBackground = Color.RoyalBlue;
            radiofX.Foreground = Color.White;
            radiofX.CheckedForeground = Color.White;
            radiofX.Alpha = 0.8f;
            // All three slot radios share this handler. It ignores the sender and reads IsChecked
            // on all three, so the result is the same whichever radio raised the event.
            radiofX.CheckedChanged += OnSelectedFunctionChanged;
            radiofX.BorderThickness = new Thickness();

            Grid.SetRow(gridRoot, radiofX, 0);
            Grid.SetColumn(gridRoot, radiofX, 0);
            gridRoot.Children.Add(radiofX);

            #endregion f(x,y)

            #region g(x,y)

            radiofY = new RadioButton(game, gridRoot, Fonts.Large);
            radiofY.GroupName = "FunctionName";
            radiofY.Text = "y(u,v)";
            radiofY.FontScale = CAPTION_FONT_SCALE * 1.1f;
            radiofY.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radiofY.HorizontalAlignment = HorizontalAlignment.Stretch;
            radiofY.Margin = new Thickness(1, 0, -23, 3);
            radiofY.Background = Color.Gray;
            radiofY.CheckedBackground = Color.RoyalBlue;
            radiofY.Foreground = Color.White;
            radiofY.CheckedForeground = Color.White;
            radiofY.BorderThickness = new Thickness();
            radiofY.Alpha = 0.8f;
            radiofY.CheckedChanged += OnSelectedFunctionChanged;

            Grid.SetRow(gridRoot, radiofY, 1);
            Grid.SetColumn(gridRoot, radiofY, 0);
            gridRoot.Children.Add(radiofY);
            // Child label of radiofY, assigned as its Symbol. SetFunctionType shows it only in
            // spherical mode.
            lblPhi = new Label(game, radiofY, Fonts.Symbol);
            // Drawn with the symbol font, so the text shows as a symbol rather than as this
            // letter.
            lblPhi.Text = 'j'.ToString();
            lblPhi.FontScale = CAPTION_FONT_SCALE;
            lblPhi.VerticalAlignment = WPFLight.Components.VerticalAlignment.Top;
            lblPhi.HorizontalAlignment = HorizontalAlignment.Left;
            lblPhi.Left = 11;
            lblPhi.Top = 5;
            radiofY.Symbol = lblPhi;

            #endregion g(x,y)

            #region h(x,y)

            radiofZ = new RadioButton(game, gridRoot, Fonts.Large);
            radiofZ.GroupName = "FunctionName";
            radiofZ.Text = "z(u,v)";
            radiofZ.FontScale = CAPTION_FONT_SCALE * 1.1f;
            radiofZ.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            radiofZ.HorizontalAlignment = HorizontalAlignment.Stretch;
            radiofZ.BorderThickness = new Thickness();
            radiofZ.Margin = new Thickness(1, 0, -23, 3);
            radiofZ.Background = Color.Gray;
            radiofZ.CheckedBackground = Color.RoyalBlue;
            radiofZ.Foreground = Color.White;
            radiofZ.CheckedForeground = Color.White;
            radiofZ.BorderThickness = new Thickness();
            radiofZ.Alpha = 0.8f;
            radiofZ.CheckedChanged += OnSelectedFunctionChanged;

            Grid.SetRow(gridRoot, radiofZ, 2);
            Grid.SetColumn(gridRoot, radiofZ, 0);
            gridRoot.Children.Add(radiofZ);
            lblTheta = new Label(game, radiofZ, Fonts.Symbol);
            // Drawn with the symbol font like lblPhi, and its foreground colour is copied from
            // radiofZ.
            lblTheta.Text = 'J'.ToString();
            lblTheta.FontScale = CAPTION_FONT_SCALE;
            lblTheta.Foreground = radiofZ.Foreground;
            lblTheta.VerticalAlignment = WPFLight.Components.VerticalAlignment.Top;
            lblTheta.HorizontalAlignment = HorizontalAlignment.Left;
            lblTheta.Left = 11;
            lblTheta.Top = 5;
            radiofZ.Symbol = lblTheta;

            #endregion h(x,y)
            #region Equals =
            // The = key runs OnSave, which validates the input and then stores it and leaves, or
            // in calculator mode shows a result.
            var cmdEquals = new Button(game, gridRoot, Fonts.Large);
            cmdEquals.Text = "=";
            cmdEquals.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            cmdEquals.HorizontalAlignment = HorizontalAlignment.Stretch;
            cmdEquals.Margin = THICKNESS;
            cmdEquals.Background = new Color(0.3f, 0.3f, 0.3f);
            cmdEquals.Foreground = Color.White;
            cmdEquals.Visible = true;
            cmdEquals.FontScale = 0.8f;
            cmdEquals.BorderThickness = new Thickness();
            cmdEquals.Click += OnSave;

            Grid.SetRow(gridRoot, cmdEquals, 1);
            Grid.SetColumn(gridRoot, cmdEquals, 9);
            Grid.SetColumnSpan(gridRoot, cmdEquals, 2);
            gridRoot.Children.Add(cmdEquals);

            var cmdCancel = new Button(game, gridRoot, Fonts.Large);
            cmdCancel.Text = "CANCEL";
            cmdCancel.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            cmdCancel.HorizontalAlignment = HorizontalAlignment.Stretch;
            cmdCancel.Margin = THICKNESS;
            cmdCancel.Background = new Color(0.5f, 0.1f, 0.1f);
            cmdCancel.Foreground = Color.White;
            cmdCancel.Visible = true;
            cmdCancel.FontScale = 0.35f;
            cmdCancel.BorderThickness = new Thickness(0f);
            // Leaves without saving. Edits stay in the text expressions until the next Show
            // rebuilds them from the stored functions.
            cmdCancel.Click += (sender, e) => Graph3DGame.Current.Show<GraphScreen>();

            Grid.SetRow(gridRoot, cmdCancel, 2);
            Grid.SetColumn(gridRoot, cmdCancel, 9);
            Grid.SetColumnSpan(gridRoot, cmdCancel, 2);
            gridRoot.Children.Add(cmdCancel);
            #endregion
            #region Background

            // Full-screen 30% black veil. With DrawOrder 4 it is drawn below the trial panel,
            // which has DrawOrder 5.
            rcBackground = new Rectangle(Game, this);
            rcBackground.Left = 0f;
            rcBackground.Top = 0f;
            rcBackground.DrawOrder = 4;
            rcBackground.Background = Color.Black;
            rcBackground.Alpha = 0.3f;
            rcBackground.Width = this.ActualWidth;
            rcBackground.Height = this.ActualHeight;

            // 500×260 panel placed at (150, 100). The labels and buttons below use Left and Top
            // offsets inside it.
            rcTrialBackground = new Rectangle(Game, this);
            rcTrialBackground.Left = 150f;
            rcTrialBackground.Top = 100f;
            rcTrialBackground.DrawOrder = 5;
            rcTrialBackground.Background = new Color(0f, 0f, 0f, 0.65f);
            rcTrialBackground.BorderColor = new Color(1f, 1f, 1f, 0.3f);
            rcTrialBackground.BorderThickness = new Thickness(1f);
            rcTrialBackground.Width = 500f;
            rcTrialBackground.Height = 260f;
            Children.Add(rcTrialBackground);

            lblTrialTitle = new Label(Game, rcTrialBackground, Fonts.Large);
            lblTrialTitle.DrawOrder = 6;
            lblTrialTitle.Left = 20f;
            lblTrialTitle.Top = 18f;
            lblTrialTitle.Width = rcTrialBackground.Width - 20f;
            lblTrialTitle.Text = "Trial-Version";
            lblTrialTitle.Foreground = Color.White;
            lblTrialTitle.FontScale = VARIABLE_FONT_SCALE;
            Children.Add(lblTrialTitle);

            lblTrial = new Label(Game, rcTrialBackground, Fonts.Large);
            lblTrial.DrawOrder = 6;
            lblTrial.Left = 20f;
            lblTrial.Top = 60f;
            lblTrial.FontScale = FUNCTION_FONT_SCALE;
            lblTrial.Width = rcTrialBackground.Width - 20f;
            lblTrial.Text = "To visualize a custom graph,";
            lblTrial.Foreground = Color.White;
            rcTrialBackground.Children.Add(lblTrial);

            lblTrial2 = new Label(Game, rcTrialBackground, Fonts.Large);
            lblTrial2.DrawOrder = 7;
            lblTrial2.Left = 20f;
            lblTrial2.Top = 95f;
            lblTrial2.FontScale = FUNCTION_FONT_SCALE;
            lblTrial2.Width = rcTrialBackground.Width - 20f;
            lblTrial2.Text = "please purchase the fullversion.";
            lblTrial2.Foreground = Color.White;
            rcTrialBackground.Children.Add(lblTrial2);

            lblTrial3 = new Label(Game, rcTrialBackground, Fonts.Large);
            lblTrial3.DrawOrder = 7;
            lblTrial3.Left = 20f;
            lblTrial3.Top = 130f;
            lblTrial3.FontScale = FUNCTION_FONT_SCALE;
            lblTrial3.Width = rcTrialBackground.Width - 20f;
            lblTrial3.Text = "Thank you =)";
            lblTrial3.Foreground = Color.White;
            rcTrialBackground.Children.Add(lblTrial3);

            // OK sits to the right of the store button, at Left 320 against 80 with the same Top
            // of 180, and only hides the panel.
            var cmdOK = new Button(game, rcTrialBackground, Fonts.Large);
            cmdOK.Text = "OK";
            cmdOK.DrawOrder = 7;
            cmdOK.Left = 320f;
            cmdOK.Top = 180f;
            cmdOK.Width = 160f;
            cmdOK.Height = 70f;
            cmdOK.FontScale = MODE_FONT_SCALE;
            cmdOK.Background = new Color(1f, 1f, 1f, 0.8f);
            cmdOK.Foreground = Color.Black;
            cmdOK.Click += (sender, e) => HideTrialInfo();
            rcTrialBackground.Children.Add(cmdOK);

            var cmdPlayStore = new Button(game, rcTrialBackground, Fonts.Large);
            cmdPlayStore.Text = "Play-Store";
            cmdPlayStore.DrawOrder = 6;
            cmdPlayStore.Left = 80f;
            cmdPlayStore.Top = 180f;
            cmdPlayStore.Width = 220f;
            cmdPlayStore.Height = 70f;
            cmdPlayStore.FontScale = MODE_FONT_SCALE;
            cmdPlayStore.Background = new Color(1f, 1f, 1f, 0.8f);
            cmdPlayStore.Foreground = Color.Black;
            // Any failure to open the store page is swallowed, and the trial panel then stays
            // visible.
            cmdPlayStore.Click += (sender, e) => {
                try
                {
                    var marketplaceDetailTask = new MarketplaceDetailTask();
                    marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
                    marketplaceDetailTask.ContentIdentifier = "com.RalriTo.VisualGraph3D";
                    marketplaceDetailTask.Show();
                    // Reached only when Show returned without throwing, so the panel closes only
                    // after the store page was requested.
                    HideTrialInfo();
                }
                catch { }
            };
            rcTrialBackground.Children.Add(cmdPlayStore);
            #endregion Background
            #region Results (X, Y, Z)
            // 440 px wide, centred and stretched to full height. Its single star cell stacks the
            // OK button, the table and the result label.
            gridResults = new Grid(game, this);
            gridResults.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            gridResults.HorizontalAlignment = WPFLight.Components.HorizontalAlignment.Center;
            gridResults.Width = 440;
            gridResults.Margin = new Thickness(10f);
            gridResults.Background = new Color(0, 0, 0, 0.3f);
            gridResults.BorderThickness = new Thickness(1f);
            gridResults.BorderColor = new Color(1f, 1f, 1f) * 0.23f;
            gridResults.Visible = true;
            // Kept visible with alpha 0 so the fade animation alone controls whether it shows.
            gridResults.Alpha = 0;

            gridResults.ColumnDefinitions.Add(ColumnDefinition.Star);
            gridResults.RowDefinitions.Add(RowDefinition.Star);

            Children.Add(gridResults);

            // Bottom-centre OK button. HideResults re-enables the editor and fades the overlay
            // out.
            cmdHideResults = new Button(game, gridResults, Fonts.Large);
            cmdHideResults.Text = "OK";
            cmdHideResults.Width = 135;
            cmdHideResults.Height = 55;
            cmdHideResults.VerticalAlignment = WPFLight.Components.VerticalAlignment.Bottom;
            cmdHideResults.HorizontalAlignment = HorizontalAlignment.Center;
            cmdHideResults.Margin = new Thickness(25f);
            cmdHideResults.Background = new Color(0.3f, 0.3f, 0.3f) * 0.8f;
            cmdHideResults.BorderThickness = new Thickness(1f);
            cmdHideResults.BorderColor = new Color(1f, 1f, 1f) * 0.2f;
            cmdHideResults.Foreground = Color.White;
            cmdHideResults.Visible = true;
            cmdHideResults.FontScale = FUNCTION_FONT_SCALE;
            cmdHideResults.BorderThickness = new Thickness();
            cmdHideResults.Click += (sender, e) => HideResults();
            gridResults.Children.Add(cmdHideResults);

            // The 95 px bottom margin keeps the rows clear of the OK button, which is 55 px high
            // with a 25 px margin, 80 px in total.
            dataGridResults = new DataGrid(game, gridResults, Fonts.Large);
            dataGridResults.FontScale = FUNCTION_FONT_SCALE;
            dataGridResults.Margin = new Thickness(0, 0, 0, 95f);
            dataGridResults.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            dataGridResults.HorizontalAlignment = HorizontalAlignment.Stretch;
            dataGridResults.LoadItem += dataGridResults_LoadItem;
            // CURSOR_FONT_SCALE (0.6) is reused here as the star weight, making X and Y each 0.6
            // of the Z column's width.
            dataGridResults.Columns.Add(new ColumnHeader("X", new GridLength(CURSOR_FONT_SCALE, GridUnitType.Star)) { TextAlignment = TextAlignment.Right, TextColor = Color.White * 0.7f });
            dataGridResults.Columns.Add(new ColumnHeader("Y", new GridLength(CURSOR_FONT_SCALE, GridUnitType.Star)) { TextAlignment = TextAlignment.Right, TextColor = Color.White * 0.7f });
            dataGridResults.Columns.Add(new ColumnHeader("Z=f(x,y)", new GridLength(1, GridUnitType.Star)) { TextAlignment = TextAlignment.Right, TextColor = Color.White });
            gridResults.Children.Add(dataGridResults);

            // Single-number output for formulas without variables. It sits 20 px from the left and
            // 50 px from the top of the overlay, and ShowResult fills it.
            lblResult = new Label(game, gridResults, Fonts.Large);
            lblResult.HorizontalAlignment = HorizontalAlignment.Stretch;
            lblResult.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            lblResult.TextAlignment = TextAlignment.Left;
            lblResult.Margin = new Thickness(20, 50, 0, 0);
            lblResult.Background = Color.Gray;
            lblResult.FontScale = 0.5f;
            lblResult.Text = string.Empty;
            gridResults.Children.Add(lblResult);
            #endregion
            // Show reselects this slot, and it stays X until a save records another.
            lastSelectedFunction = SelectedFunction.X;
        }
        #endregion
        /// <summary>
        /// Swaps the edited expression to the checked slot. Reset is called on every switch,
        /// presumably to reposition the cursor, before focus is given back.
        /// </summary>
        private void OnSelectedFunctionChanged(object sender, EventArgs e)
        {
            if (radiofX.IsChecked)
            {
                // Creates a missing slot expression on demand. The constructor and RefreshFunction
                // normally keep all three fields set.
                if (textExpressionX == null)
                    textExpressionX = new TextExpression();
                container.Expression = textExpressionX;
            }
            else if (radiofY.IsChecked)
            {
                if (textExpressionY == null)
                    textExpressionY = new TextExpression();
                container.Expression = textExpressionY;
            }
            else if (radiofZ.IsChecked)
            {
                if (textExpressionZ == null)
                    textExpressionZ = new TextExpression();
                container.Expression = textExpressionZ;
            }
            // If no slot radio is checked, the container keeps its previous expression, which is
            // still reset and focused here.
            if (container.Expression != null)
            {
                container.Expression.Reset();
                container.Expression.Focus();
            }
        }
        private void OnFocusChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Called from Show, from the OK button and from the store button. It hides the panel and
        /// veil and re-enables both grids so keys and mode buttons accept input again.
        /// </summary>
        private void HideTrialInfo()
        {
            rcTrialBackground.Visible = false;
            rcBackground.Visible = false;
            gridRoot.Enabled = true;
            gridMode.Enabled = true;
        }

        private void ShowTrialInfo()
        {
            rcTrialBackground.Visible = true;
            rcBackground.Visible = true;
            gridRoot.Enabled = false;
            gridMode.Enabled = false;
        }

        /// <summary>
        /// A field that fails to parse is replaced with the default value formatted invariantly, so
        /// '.' is always the decimal separator.
        /// </summary>
        private TextExpression GetRangeExpression(string expression, float defaultValue)
        {
            MathParser parser = new MathParser();
            try
            {
                return parser.Parse(expression).ToTextExpression();
            }
            catch
            {
                return new TextExpression(defaultValue.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Keys and options are built before base.Initialize so they are part of the tree it sets
        /// up. The handlers are then called explicitly, because the setters only fire on a change.
        /// </summary>
        public override void Initialize()
        {
            AddCalculator();
            AddOptions();

            base.Initialize();

            // Values come from Settings. Because both setters skip unchanged values, the explicit
            // handler calls below make the radios match even when the settings equal the current
            // field values.
            Mode = Settings.Current.AppMode;
            AngleMeasurement = Settings.Current.AngleMeasurement;

            OnAppModeChanged();
            // With Shift starting false, this shows every key registered as false or null and
            // hides the second-layer keys.
            OnShiftChanged(false);
            // Starts with the options row closed and the container spanning all three formula
            // rows.
            SetOptionsVisibility(false);
            OnAngleMeasurementChanged();
        }

        /// <summary>
        /// Creates the keypad in gridRoot rows 4–7 plus the cursor keys in row 0. Each key's label,
        /// InputText and Tag decide what OnClick inserts, and pairs of keys share cells between the
        /// two shift layers.
        /// </summary>
        private void AddCalculator()
        {
            #region Sqrt, Root, Div
            // Row 5, columns 1–3. Column 0 of row 5 holds the 2nd toggle. These three keys have no
            // label, only an image drawn at a per-texture offset inside a 58×58 box.
            var cmdDiv = AddButton(string.Empty, null, "div", ButtonType.Function, false, null, 5, 1);
            cmdDiv.Image = Textures.Div;
            cmdDiv.ImageDestination = new Microsoft.Xna.Framework.Rectangle(7, 0, 58, 58);
            var cmdSqrt = AddButton(string.Empty, null, "sqrt", ButtonType.Function, false, null, 5, 2);
            cmdSqrt.Image = Textures.Sqrt;
            cmdSqrt.ImageDestination = new Microsoft.Xna.Framework.Rectangle(2, -2, 58, 58);
            var cmdRoot = AddButton(string.Empty, null, "root", ButtonType.Function, false, null, 5, 3);
            cmdRoot.Image = Textures.Root;
            cmdRoot.ImageDestination = new Microsoft.Xna.Framework.Rectangle(4, -1, 58, 58);
            #endregion
            #region Brackets
            // Brackets carry Tag Bracket, so OnClick's non-function branch inserts Text[0]: '(' or
            // ')'.
            AddButton("(", null, null, ButtonType.Bracket, false, null, 5, 4);
            AddButton(")", null, null, ButtonType.Bracket, false, null, 5, 5);
            #endregion
            #region Hyp
            // Row 6, column 0. It gets no Click handler and is not registered in shiftButtons. It
            // only holds the state that the trigonometric keys read when pressed.
            toggleHyp = new CheckButton(this.Game, this.gridRoot, Fonts.Large);
            toggleHyp.Text = "hyp";
            toggleHyp.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            toggleHyp.HorizontalAlignment = HorizontalAlignment.Stretch;
            toggleHyp.Margin = THICKNESS;
            toggleHyp.BorderThickness = new Thickness(0f);
            toggleHyp.Background = FUNCTION_BACKGROUND;
            toggleHyp.Foreground = FUNCTION_FOREGROUND;
            // Background and checked background are the same, so the checked state shows only as
            // dark red text.
            toggleHyp.CheckedBackground = FUNCTION_BACKGROUND;
            toggleHyp.CheckedForeground = Color.DarkRed;
            toggleHyp.FontScale = FUNCTION_FONT_SCALE;

            Grid.SetRow(gridRoot, toggleHyp, 6);
            Grid.SetColumn(gridRoot, toggleHyp, 0);

            gridRoot.Children.Add(toggleHyp);
            #endregion
            #region Function row 1

            // Unshifted trigonometric keys in row 6, columns 1–4. With hyp checked, OnClick
            // inserts the hyperbolic form instead.
            AddButton("sin", null, null, ButtonType.Function, false, false, 6, 1);
            AddButton("cos", null, null, ButtonType.Function, false, false, 6, 2);
            AddButton("tan", null, null, ButtonType.Function, false, false, 6, 3);
            AddButton("cot", null, null, ButtonType.Function, false, false, 6, 4);
            // Drawn as a glyph from the symbol font. The press inserts 'π' through InputText "PI",
            // not the drawn character.
            AddButton('p', null, "PI", ButtonType.Variable, false, null, 6, 5);
            // Shifted functions share grid cells with the unshifted row above. OnShiftChanged
            // shows only one of each pair at a time.
            AddButton("asin", null, null, ButtonType.Function, false, true, 6, 1);
            AddButton("acos", null, null, ButtonType.Function, false, true, 6, 2);
            AddButton("atan", null, null, ButtonType.Function, false, true, 6, 3);
            AddButton("acot", null, null, ButtonType.Function, false, true, 6, 4);
            #endregion
            #region Function row 2

            // e is a Variable key, so OnClick inserts the single letter 'e' as text.
            AddButton("e", null, null, ButtonType.Variable, false, false, 7, 0);
            // x² and x³ show "x" with a small exponent. Their InputText "^2" and "^3" makes
            // OnClick insert an exponent box prefilled with 2 or 3, and xⁿ with "^" inserts an
            // empty one.
            AddButton("x", "2", "^2", ButtonType.Variable, false, false, 7, 1);
            AddButton("x", "3", "^3", ButtonType.Variable, false, false, 7, 2);
            AddButton("x", "n", "^", ButtonType.Variable, false, false, 7, 3);
            // References are kept so SetFunctionType can relabel these keys. Shift null keeps them
            // visible on both layers.
            cmdVariableX = AddButton("x", null, null, ButtonType.Variable, false, null, 7, 4);
            cmdVariableY = AddButton("y", null, null, ButtonType.Variable, false, null, 7, 5);
            // Shares cells 0 to 3 of row 7 with e, x², x³ and xⁿ and replaces them while 2nd is
            // on. Column 0 is already taken by the e key.
            AddButton("log", null, null, ButtonType.Function, false, true, 7, 0);
            AddButton("ln", null, null, ButtonType.Function, false, true, 7, 1);
            AddButton("abs", null, null, ButtonType.Function, false, true, 7, 2);
            // "!" is tagged Function, so OnClick matches it by its label and inserts the '!'
            // character.
            AddButton("!", null, null, ButtonType.Function, false, true, 7, 3);

            #endregion
            #region Types
            // Nested one-row, three-column grid in row 4, columns 0–3, holding the three type
            // radios side by side.
            Grid grid = new Grid(base.Game, gridRoot);

            grid.RowDefinitions.Add(RowDefinition.Star);
            grid.ColumnDefinitions.Add(ColumnDefinition.Star);
            grid.ColumnDefinitions.Add(ColumnDefinition.Star);
            grid.ColumnDefinitions.Add(ColumnDefinition.Star);
            Grid.SetRow(gridRoot, grid, 4);
            Grid.SetColumn(gridRoot, grid, 0);
            Grid.SetColumnSpan(gridRoot, grid, 4);
            radioCartesian = new RadioButton(Game, grid, Fonts.Large);
            radioParametrical = new RadioButton(Game, grid, Fonts.Large);
            radioSpherical = new RadioButton(Game, grid, Fonts.Large);

            // OnCheckedChanged switches on this Tag and calls SetFunctionType, which also clears
            // all three slots. Switching the type in the UI therefore discards what was typed.
            radioCartesian.Tag = FunctionType.Cartesian;
            radioCartesian.Text = "f(x,y)";
            radioCartesian.FontScale = TEXT_FONT_SCALE * 1.2f;
            radioCartesian.Style = Styles.ModeStyle;
            radioCartesian.CheckedChanged += OnCheckedChanged;

            radioParametrical.Tag = FunctionType.Parametric;
            radioParametrical.Text = "PARAM.";
            radioParametrical.FontScale = TEXT_FONT_SCALE * 0.8f;
            radioParametrical.Style = Styles.ModeStyle;
            radioParametrical.CheckedChanged += OnCheckedChanged;

            radioSpherical.Tag = FunctionType.Spherical;
            radioSpherical.Text = "SPHERE";
            radioSpherical.FontScale = TEXT_FONT_SCALE * 0.8f;
            radioSpherical.Style = Styles.ModeStyle;
            radioSpherical.CheckedChanged += OnCheckedChanged;

            Grid.SetColumn(grid, radioParametrical, 1);
            Grid.SetColumn(grid, radioSpherical, 2);

            grid.Children.Add(radioCartesian);
            grid.Children.Add(radioParametrical);
            grid.Children.Add(radioSpherical);

            gridRoot.Children.Add(grid);
            #endregion
            #region Number row 1/2/3
            int column = 0;
            int row = 4;
            // Lays out the number pad three per row from row 4, in columns 8 to 10. The eleventh
            // key "." lands in row 7 after "0".
            string[] numbers = new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", "." };

            foreach (string nr in numbers)
            {
                // column + 8 maps pad columns 0–2 to grid columns 8–10, right of the operators in
                // column 7.
                AddButton(nr, null, null, ButtonType.Number, false, null, row, column + 8);
                column++;

                if (column == NUMBER_COLUMN_SIZE)
                {
                    column = 0;
                    row++;
                }
            }
            #endregion
            #region Operator + - x /

            // Operators are stacked in column 7, rows 4–7, top to bottom: + - × /.
            AddButton("+", null, null, ButtonType.Operator, false, null, 4, 7);
            AddButton("-", null, null, ButtonType.Operator, false, null, 5, 7);
            // Labelled "x" but inserts '*'. OnClick only treats "x" as a power key when InputText
            // starts with '^', so this key stays multiplication.
            AddButton("x", null, "*", ButtonType.Operator, false, null, 6, 7);
            AddButton("/", null, null, ButtonType.Operator, false, null, 7, 7);
            #endregion
            #region Cursor <>
            // Cursor keys sit in row 0, columns 9–10, above = and CANCEL. Like DEL, they pass
            // HasInterval true, while all other keys pass false.
            AddButton("<", null, null, ButtonType.Cursor, true, null, 0, 9);
            AddButton(">", null, null, ButtonType.Cursor, true, null, 0, 10);
            #endregion
            #region DEL AC

            // DEL and AC fill row 4, columns 4–5, next to the type selector that spans columns
            // 0–3.
            AddButton("DEL", null, null, ButtonType.Calculator, true, null, 4, 4);
            AddButton("AC", null, null, ButtonType.Calculator, false, null, 4, 5);
            #endregion
            #region Shift btn
            // Local toggle whose state is copied into Shift. Show re-applies the Shift property,
            // not this control.
            var toggleShift = new CheckButton(this.Game, this.gridRoot, Fonts.Large);
            toggleShift.Text = "2nd";
            toggleShift.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            toggleShift.HorizontalAlignment = HorizontalAlignment.Stretch;
            toggleShift.Margin = THICKNESS;
            toggleShift.BorderThickness = new Thickness(0f);
            toggleShift.Background = new Color(0.3f, 0.3f, 0.3f);
            toggleShift.Foreground = Color.White;
            toggleShift.CheckedBackground = new Color(0, 162, 232);
            toggleShift.CheckedForeground = Color.White;
            toggleShift.CheckedChanged += (s, e) => Shift = toggleShift.IsChecked;
            toggleShift.FontScale = FUNCTION_FONT_SCALE;

            Grid.SetRow(gridRoot, toggleShift, 5);
            Grid.SetColumn(gridRoot, toggleShift, 0);

            gridRoot.Children.Add(toggleShift);

            #endregion
        }
        private void AddOptions()
        {
            #region F(x,y)
            // Horizontal row for the option buttons, placed in row 2, columns 1–8, the cell the
            // container gives up while options are shown.
            stackOptions = new StackPanel(Game, gridRoot)
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(1, 1, 10, 3)
            };
            Grid.SetRow(gridRoot, stackOptions, 2);
            Grid.SetColumn(gridRoot, stackOptions, 1);
            Grid.SetColumnSpan(gridRoot, stackOptions, 8);
            gridRoot.Children.Add(stackOptions);

            // Shared button style: no border and a grey background at 80% alpha.
            var style = new Style(Styles.DefaultButtonStyle);
            style["BorderThickness"] = new Thickness(0);
            style["Background"] = new Color(0.5f, 0.5f, 0.5f, 0.8f);

            cmdDifferentiateX = new Button(Game, stackOptions, Fonts.Large);
            cmdDifferentiateX.Text = "fx(x,y)";
            cmdDifferentiateX.Width = 95f;
            cmdDifferentiateX.Style = style;
            cmdDifferentiateX.Click += OnDifferentiateX;
            stackOptions.Children.Add(cmdDifferentiateX);

            cmdDifferentiateY = new Button(Game, stackOptions, Fonts.Large);
            cmdDifferentiateY.Text = "fy(x,y)";
            cmdDifferentiateY.Width = 90f;
            cmdDifferentiateY.Style = style;
            cmdDifferentiateY.Click += OnDifferentiateY;
            stackOptions.Children.Add(cmdDifferentiateY);

            cmdSimplify = new Button(Game, stackOptions, Fonts.Large);
            cmdSimplify.Text = "Simplify";
            cmdSimplify.Width = 115f;
            cmdSimplify.Style = style;
            cmdSimplify.Click += OnSimplify;
            stackOptions.Children.Add(cmdSimplify);

            #endregion
        }

        /// <summary>
        /// Replaces the current slot with the simplified partial derivative in y. Invalid input
        /// leaves the slot unchanged, and errors are only written to the console.
        /// </summary>
        private void OnDifferentiateY(object sender, EventArgs e)
        {
            try
            {
                // Validate gates the parse. Input that validates but still fails to parse,
                // differentiate or simplify ends in the catch below with the slot unchanged.
                if (container.Expression.Validate())
                {
                    MathParser parser = new MathParser();
                    // The container text is parsed again rather than reused, so the result
                    // reflects exactly what is displayed.
                    var f = parser.Simplifier.Simplify(parser.Parse(container.Expression.ToString()).Differentiate((Variable)"y")).ToTextExpression();
                    if (radiofX.IsChecked)
                    {
                        textExpressionX = f;
                    }
                    else if (radiofY.IsChecked)
                    {
                        textExpressionY = f;
                    }
                    else if (radiofZ.IsChecked)
                    {
                        textExpressionZ = f;
                    }
                    // Both the slot field and the container must point to the new object.
                    // Otherwise a save would read the old formula.
                    container.Expression = f;
                    // Focus moves keyboard input to the new expression, so the next key press
                    // edits the derivative and not the replaced object.
                    f.Focus();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Same as OnDifferentiateY, but differentiates with respect to x.
        /// </summary>
        private void OnDifferentiateX(object sender, EventArgs e)
        {
            try
            {
                if (container.Expression.Validate())
                {
                    MathParser parser = new MathParser();
                    // Only the differentiation variable differs from OnDifferentiateY. The result
                    // replaces the checked slot in the same way, so the original formula is lost.
                    var f = parser.Simplifier.Simplify(parser.Parse(container.Expression.ToString()).Differentiate((Variable)"x")).ToTextExpression();
                    if (radiofX.IsChecked)
                    {
                        textExpressionX = f;
                    }
                    else if (radiofY.IsChecked)
                    {
                        textExpressionY = f;
                    }
                    else if (radiofZ.IsChecked)
                    {
                        textExpressionZ = f;
                    }
                    container.Expression = f;
                    f.Focus();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Replaces the current slot with its simplified form.
        /// </summary>
        private void OnSimplify(object sender, EventArgs e)
        {
            try
            {
                if (container.Expression.Validate())
                {
                    MathParser parser = new MathParser();
                    // No variable is involved here. Parse or simplify failures are caught and
                    // leave the slot untouched.
                    var f = parser.Simplifier.Simplify(parser.Parse(container.Expression.ToString())).ToTextExpression();
                    if (radiofX.IsChecked)
                    {
                        textExpressionX = f;
                    }
                    else if (radiofY.IsChecked)
                    {
                        textExpressionY = f;
                    }
                    else if (radiofZ.IsChecked)
                    {
                        textExpressionZ = f;
                    }
                    container.Expression = f;
                    f.Focus();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// The casts to int overflow for spans above about 214 seconds. Random.Next requires min ≤
        /// max.
        /// </summary>
        private TimeSpan GetRndTimeSpan(TimeSpan min, TimeSpan max)
        {
            return TimeSpan.FromTicks(new Random().Next((int)min.Ticks, (int)max.Ticks));
        }

        #region Overrides
        /// <summary>
        /// Rebuilds the editor from the stored functions on each show. Unchecking all three slot
        /// radios first makes sure the chosen one raises CheckedChanged and is loaded into the
        /// container.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Also checks the matching mode radio, whose handler writes the same Mode back and is
            // ignored.
            OnAppModeChanged();
            // Re-applies the stored Shift so key visibility matches the 2nd state from the
            // previous visit.
            OnShiftChanged(Shift);
            // RefreshFunction replaces the TextExpression objects, so the container is only
            // re-pointed at them by the radio selection that follows.
            RefreshFunction();
            // The trial panel is dismissed on every show, whatever state it was left in.
            HideTrialInfo();
            radiofX.IsChecked = false;
            radiofY.IsChecked = false;
            radiofZ.IsChecked = false;
            if(lastSelectedFunction == SelectedFunction.X)
            {
                radiofX.IsChecked = true;
            }
            else if(lastSelectedFunction == SelectedFunction.Y)
            {
                radiofY.IsChecked = true;
            }
            else if(lastSelectedFunction == SelectedFunction.Z)
            {
                radiofZ.IsChecked = true;
            }
            // RefreshFunction and the reselection above undo the calculator layout, which has one
            // cartesian slot, f(x,y), so it is applied once more.
            if (Mode == AppMode.Calculate)
                OnAppModeChanged();
        }

        /// <summary>
        /// Clears the base screen's focused control, so nothing on this screen keeps receiving
        /// input while it is hidden.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            FocusedControl = null;
        }
        #endregion

        /// <summary>
        /// Each branch clears all three slots, makes them visible, checks the first slot and the
        /// matching type radio, and relabels the captions and the variable keys. The RenderOptions
        /// call switches the renderer's variables to match.
        /// </summary>
        private void SetFunctionType(FunctionType t)
        {
            // Closes the options row first, because the Simplify and derivative buttons are only
            // valid for cartesian formulas.
            SetOptionsVisibility(false);

            // type is written before the switch, so Type already returns the new value inside
            // handlers raised by the radio changes below.
            type = t;

            switch (type)
            {
                case FunctionType.Cartesian:
                    radiofX.Visible = true;
                    radiofY.Visible = true;
                    radiofZ.Visible = true;
                    // Checking radiofX raises OnSelectedFunctionChanged, which points the
                    // container at textExpressionX.
                    radiofX.IsChecked = true;
                    textExpressionX.Clear();
                    textExpressionY.Clear();
                    textExpressionZ.Clear();
                    radiofX.Text = "f(x,y)";
                    radiofY.Text = "g(x,y)";
                    radiofZ.Text = "h(x,y)";
                    radioCartesian.IsChecked = true;
                    radioParametrical.IsChecked = false;
                    radioSpherical.IsChecked = false;
                    cmdVariableX.Text = "x";
                    cmdVariableY.Text = "y";
                    lblPhi.Visible = false;
                    lblTheta.Visible = false;
                    // Cartesian uses x and y, while parametric and spherical relabel the keys to u
                    // and v. The renderer is switched to match.
                    RenderOptions.SwapVariables(false);
                    break;

                case FunctionType.Parametric:
                    textExpressionX.Clear();
                    textExpressionY.Clear();
                    textExpressionZ.Clear();
                    radiofX.Visible = true;
                    radiofY.Visible = true;
                    radiofZ.Visible = true;
                    radiofX.IsChecked = true;
                    radiofX.Text = "x(u,v)";
                    radiofY.Text = "y(u,v)";
                    radiofZ.Text = "z(u,v)";
                    radioParametrical.IsChecked = true;
                    radioCartesian.IsChecked = false;
                    radioSpherical.IsChecked = false;
                    cmdVariableX.Text = "u";
                    cmdVariableY.Text = "v";
                    lblPhi.Visible = false;
                    lblTheta.Visible = false;
                    gridRoot.Invalidate();
                    RenderOptions.SwapVariables(true);
                    break;

                case FunctionType.Spherical:
                    textExpressionX.Clear();
                    textExpressionY.Clear();
                    textExpressionZ.Clear();
                    radiofX.Visible = true;
                    radiofY.Visible = true;
                    radiofZ.Visible = true;
                    radiofX.IsChecked = true;
                    radiofX.Text = "r(u,v)";
                    // Spherical slots 2 and 3 only show "(u,v)". The function name is drawn by the
                    // symbol-font labels lblPhi and lblTheta, which become visible here.
                    radiofY.Text = "(u,v)";
                    radiofZ.Text = "(u,v)";
                    radioParametrical.IsChecked = false;
                    radioCartesian.IsChecked = false;
                    radioSpherical.IsChecked = true;
                    cmdVariableX.Text = "u";
                    cmdVariableY.Text = "v";
                    lblPhi.Visible = true;
                    lblTheta.Visible = true;
                    gridRoot.Invalidate();
                    RenderOptions.SwapVariables(true);
                    break;

                // Any other value only updates type and leaves the UI unchanged.
                default:
                    break;
            }
        }
        /// <summary>
        /// Overload without a column span. It passes null, so the key keeps the grid's default
        /// span.
        /// </summary>
        private Button AddButton(string title, string exponent, string inputText, ButtonType type, bool hasInterval,
            bool? shift, int? row, int? column)
        {
            return AddButton(title, exponent, inputText, type, hasInterval, shift, row, column, null);
        }
        /// <summary>
        /// Creates one keypad key in gridRoot, styles it by its original type, registers it for
        /// shift handling and wires OnClick. It returns the key so callers can add an image or keep
        /// a reference.
        /// </summary>
        private Button AddButton(string title, string exponent, string inputText, ButtonType type, bool hasInterval,
            bool? shift, int? row, int? column, int? columnSpan)
        {
            // Bracket, CalcMode and Variable share the Function counter, but styling and the Tag
            // keep the original type. Because OnClick tests the Tag, variables and brackets go
            // through the non-function branch and are inserted as text.
            var origType = type;
            if (type == ButtonType.Bracket || type == ButtonType.CalcMode || type == ButtonType.Variable)
                type = ButtonType.Function;

            Button button = null;

            // Mode and CalcMode keys become radio buttons grouped by the type name. OnClick
            // ignores radio senders, so these keys only change state and never insert text.
            if (origType == ButtonType.Mode || origType == ButtonType.CalcMode)
            {
                button = new RadioButton(Game, gridRoot, Fonts.Large);
                ((RadioButton)button).GroupName = origType.ToString();
            }
            else
                button = new Button(Game, gridRoot, Fonts.Large);

            if (buttonIndexes == null)
                buttonIndexes = new List<Tuple<ButtonType, bool?, byte>>();

            // buttonIndexes keeps one counter per (collapsed type, shift) pair. It starts at 2 for
            // functions and 1 otherwise and is bumped for each button added. Tuples are immutable,
            // so the entry is removed and replaced.
            var index = buttonIndexes.Where(t => t.Item1 == type && t.Item2 == shift).FirstOrDefault();

            if (index == null)
            {
                index = new Tuple<ButtonType, bool?, byte>(type, shift, type == ButtonType.Function ? (byte)2 : (byte)1);
                buttonIndexes.Add(index);
            }

            button.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.Text = title;
            button.Exponent = exponent;
            button.InputText = inputText;
            button.Margin = THICKNESS;
            // Colours and scale come from origType, so a Variable key gets VARIABLE styling even
            // though it is counted under Function.
            button.Background = GetBackground(origType);
            button.Foreground = GetForeground(origType);
            button.FontScale = GetFontScale(origType);
            button.Tag = origType;
            // Alpha 210 of 255 makes every keypad button slightly translucent, whatever alpha its
            // colour table gives.
            button.Background = new Color(button.Background.R, button.Background.G, button.Background.B, (byte)210);

            // A null row or column leaves that grid attachment unset.
            if (row != null)
                Grid.SetRow(gridRoot, button, row.Value);
            if (column != null)
                Grid.SetColumn(gridRoot, button, column.Value);
            if (columnSpan != null)
                Grid.SetColumnSpan(gridRoot, button, columnSpan.Value);

            var radioButton = button as RadioButton;
            if (radioButton != null)
            {
                radioButton.CheckedBackground = GetCheckedBackground(origType);
                radioButton.CheckedForeground = GetCheckedForeground(origType);
                radioButton.CheckedChanged += OnCheckedChanged;
            }

            // The control's own alpha is 1, so any translucency comes only from the background's
            // 210 alpha set above.
            button.Alpha = 1f;
            button.BorderThickness = new Thickness();
            button.HasInterval = hasInterval;
            button.Click += OnClick;

            buttonIndexes.Remove(index);
            index = new Tuple<ButtonType, bool?, byte>(type, shift, (byte)(index.Item3 + 1));
            buttonIndexes.Add(index);

            // Each button is registered once with its shift state: true shows it only while 2nd is
            // on, false only while it is off, and null always. Adding the same button twice
            // throws.
            shiftButtons.Add(button, shift);

            // Added to gridRoot last, after every property and handler is in place.
            gridRoot.Children.Add(button);

            return button;
        }
        /// <summary>
        /// Character overload for glyphs from the symbol font, such as 'p' for the PI key. Its font
        /// scale is 20% larger than the string overload. It takes no column span.
        /// </summary>
        private Button AddButton(char c, string exponent, string inputText, ButtonType type, bool hasInterval,
            bool? shift, int? row, int? column)
        {
            var origType = type;
            if (type == ButtonType.Bracket || type == ButtonType.CalcMode || type == ButtonType.Variable)
                type = ButtonType.Function;

            Button button = null;

            if (origType == ButtonType.Mode || origType == ButtonType.CalcMode)
            {
                // Both the radio and the plain-button path use the symbol font, so the single
                // character is drawn as a glyph.
                button = new RadioButton(Game, gridRoot, Fonts.Symbol);
                ((RadioButton)button).GroupName = origType.ToString();
            }
            else
                button = new Button(Game, gridRoot, Fonts.Symbol);

            if (buttonIndexes == null)
                buttonIndexes = new List<Tuple<ButtonType, bool?, byte>>();

            var index = buttonIndexes.Where(t => t.Item1 == type && t.Item2 == shift).FirstOrDefault();

            if (index == null)
            {
                index = new Tuple<ButtonType, bool?, byte>(type, shift, type == ButtonType.Function ? (byte)2 : (byte)1);
                buttonIndexes.Add(index);
            }

            button.VerticalAlignment = WPFLight.Components.VerticalAlignment.Stretch;
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.Text = c.ToString();
            button.Exponent = exponent;
            button.InputText = inputText;
            button.Margin = THICKNESS;
            button.Background = GetBackground(origType);
            button.Foreground = GetForeground(origType);
            // Example: a Variable key gets a scale of 0.45 × 1.2 = 0.54.
            button.FontScale = GetFontScale(origType) * 1.2f;
            button.Tag = origType;
            button.Background = new Color(button.Background.R, button.Background.G, button.Background.B, (byte)210);

            if (row != null)
                Grid.SetRow(gridRoot, button, row.Value);
            if (column != null)
                Grid.SetColumn(gridRoot, button, column.Value);

            var radioButton = button as RadioButton;
            if (radioButton != null)
            {
                radioButton.CheckedBackground = GetCheckedBackground(origType);
                radioButton.CheckedForeground = GetCheckedForeground(origType);
                radioButton.CheckedChanged += OnCheckedChanged;
            }

            button.Alpha = 1f;
            button.BorderThickness = new Thickness();
            button.HasInterval = hasInterval;
            button.Click += OnClick;

            buttonIndexes.Remove(index);
            index = new Tuple<ButtonType, bool?, byte>(type, shift, (byte)(index.Item3 + 1));
            buttonIndexes.Add(index);

            shiftButtons.Add(button, shift);

            gridRoot.Children.Add(button);

            return button;
        }
        /// <summary>
        /// Only the radio-based types, CalcMode and Mode, have checked colours. Every other type
        /// gets transparent.
        /// </summary>
        private Color GetCheckedBackground(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.CalcMode:
                    return CALCMODE_CHECKEDBACKGROUND;
                case ButtonType.Mode:
                    return MODE_CHECKEDBACKGROUND;
                default:
                    return Color.Transparent;
            }
        }
        private Color GetCheckedForeground(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.CalcMode:
                    return CALCMODE_CHECKEDFOREGROUND;
                case ButtonType.Mode:
                    return MODE_CHECKEDFOREGROUND;
                default:
                    return Color.Transparent;
            }
        }
        /// <summary>
        /// Lookup by original ButtonType. A type without an entry gets a transparent background.
        /// </summary>
        private Color GetBackground(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.Function:
                    return FUNCTION_BACKGROUND;
                case ButtonType.Number:
                    return NUMBER_BACKGROUND;
                case ButtonType.Operator:
                    return OPERATOR_BACKGROUND;
                case ButtonType.Cursor:
                    return CURSOR_BACKGROUND;
                case ButtonType.Calculator:
                    return CALCULATOR_BACKGROUND;
                case ButtonType.Mode:
                    return MODE_BACKGROUND;
                case ButtonType.Bracket:
                    return BRACKET_BACKGROUND;
                case ButtonType.CalcMode:
                    return CALCMODE_BACKGROUND;
                case ButtonType.Variable:
                    return VARIABLE_BACKGROUND;
                default:
                    return Color.Transparent;
            }
        }
        /// <summary>
        /// Same lookup for text colour, with transparent as the fallback.
        /// </summary>
        private Color GetForeground(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.Function:
                    return FUNCTION_FOREGROUND;
                case ButtonType.Number:
                    return NUMBER_FOREGROUND;
                case ButtonType.Operator:
                    return OPERATOR_FOREGROUND;
                case ButtonType.Cursor:
                    return CURSOR_FOREGROUND;
                case ButtonType.Calculator:
                    return CALCULATOR_FOREGROUND;
                case ButtonType.Mode:
                    return MODE_FOREGROUND;
                case ButtonType.Bracket:
                    return BRACKET_FOREGROUND;
                case ButtonType.CalcMode:
                    return CALCMODE_FOREGROUND;
                case ButtonType.Variable:
                    return VARIABLE_FOREGROUND;
                default:
                    return Color.Transparent;
            }
        }
        /// <summary>
        /// Types without an entry fall back to a scale of 1.
        /// </summary>
        private float GetFontScale(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.Function:
                    return FUNCTION_FONT_SCALE;
                case ButtonType.Number:
                    return NUMBER_FONT_SCALE;
                case ButtonType.Operator:
                    return OPERATOR_FONT_SCALE;
                case ButtonType.Cursor:
                    return CURSOR_FONT_SCALE;
                case ButtonType.Calculator:
                    return CALCULATOR_FONT_SCALE;
                case ButtonType.Mode:
                    return MODE_FONT_SCALE;
                case ButtonType.Bracket:
                    return BRACKET_FONT_SCALE;
                case ButtonType.CalcMode:
                    return CALCMODE_FONT_SCALE;
                case ButtonType.Variable:
                    return VARIABLE_FONT_SCALE;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// Shared by the type radios and by radio keys from AddButton. Only a radio that became
        /// checked and whose Tag is a FunctionType acts, so events from the radio that was
        /// unchecked and from keys tagged with a ButtonType are ignored.
        /// </summary>
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            if (sender is RadioButton)
            {
                RadioButton rdb = (RadioButton)sender;
                if (rdb.IsChecked && rdb.Tag is FunctionType)
                {
                    switch ((FunctionType)rdb.Tag)
                    {
                        case FunctionType.Cartesian:
                            SetFunctionType(FunctionType.Cartesian);
                            break;

                        case FunctionType.Parametric:
                            SetFunctionType(FunctionType.Parametric);
                            break;

                        case FunctionType.Spherical:
                            SetFunctionType(FunctionType.Spherical);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the slots for the current type and, only when all pass, builds functions.
        /// Visualize saves hand F, G and H to the game and hide the screen, while calculator saves
        /// show a value or a table and stay.
        /// </summary>
        private void OnSave(object sender, EventArgs e)
        {
            bool valid = true;
            // Clears the previous single result before anything new is computed.
            lblResult.Text = string.Empty;

            MathParser parser = new MathParser();

            // Parametric and spherical need all three parts. In cartesian mode each slot is
            // optional, and only non-empty ones must validate.
            if (type != FunctionType.Cartesian)
            {
                if (!textExpressionX.Validate())
                {
                    valid = false;
                }
                if (!textExpressionY.Validate())
                {
                    valid = false;
                }
                if (!textExpressionZ.Validate())
                {
                    valid = false;
                }
            }
            else
            {
                if (!textExpressionX.IsEmpty() && !textExpressionX.Validate())
                    valid = false;

                if (!textExpressionY.IsEmpty() && !textExpressionY.Validate())
                    valid = false;

                if (!textExpressionZ.IsEmpty() && !textExpressionZ.Validate())
                    valid = false;
            }
            
            if (valid)
            {
                // The angle unit is persisted only when the input is valid.
                Settings.Current.AngleMeasurement = angleMeasurement;

                if (type == FunctionType.Spherical)
                {
                    if (radiofX.IsChecked)
                    {
                        lastSelectedFunction = SelectedFunction.X;
                    }
                    else if (radiofY.IsChecked)
                    {
                        lastSelectedFunction = SelectedFunction.Y;
                    }
                    else if (radiofZ.IsChecked)
                    {
                        lastSelectedFunction = SelectedFunction.Z;
                    }
                    // A spherical or parametric surface is stored as one function built from all
                    // three slots, so the G and H graph slots are cleared.
                    FunctionF = Function.CreateSpherical(textExpressionX.ToString(), textExpressionY.ToString(), textExpressionZ.ToString(), angleMeasurement);
                    Graph3DGame.Current.CurrentFunctionF = FunctionF;
                    Graph3DGame.Current.CurrentFunctionG = null;
                    Graph3DGame.Current.CurrentFunctionH = null;
                    Hide();
                }
                else if (type == FunctionType.Parametric)
                {
                    if (radiofX.IsChecked)
                    {
                        lastSelectedFunction = SelectedFunction.X;
                    }
                    else if (radiofY.IsChecked)
                    {
                        lastSelectedFunction = SelectedFunction.Y;
                    }
                    else if (radiofZ.IsChecked)
                    {
                        lastSelectedFunction = SelectedFunction.Z;
                    }
                    // Parametric uses the three-string Function constructor, while spherical goes
                    // through CreateSpherical. Both are given angleMeasurement.
                    FunctionF = new Function(textExpressionX.ToString(), textExpressionY.ToString(), textExpressionZ.ToString(), angleMeasurement);
                    Graph3DGame.Current.CurrentFunctionF = FunctionF;
                    Graph3DGame.Current.CurrentFunctionG = null;
                    Graph3DGame.Current.CurrentFunctionH = null;
                    Hide();
                }
                else if (type == FunctionType.Cartesian)
                {
                    if (!textExpressionX.IsEmpty())
                    {
                        // Cartesian functions use the AngleMeasurement property, which is the same
                        // value as angleMeasurement.
                        FunctionF = new Function(textExpressionX.ToString(), AngleMeasurement);
                    }
                    else
                    {
                        FunctionF = null;
                    }
                    if (!textExpressionY.IsEmpty())
                    {
                        FunctionG = new Function(textExpressionY.ToString(), AngleMeasurement);
                    }
                    else
                    {
                        FunctionG = null;
                    }
                    if (!textExpressionZ.IsEmpty())
                    {
                        FunctionH = new Function(textExpressionZ.ToString(), AngleMeasurement);
                    }
                    else
                    {
                        FunctionH = null;
                    }

                    if (Mode == AppMode.Calculate)
                    {
                        // In calculator mode only the first formula is evaluated. An empty first
                        // formula ends the save without a result and without leaving the screen.
                        if (FunctionF == null)
                            return;

                        // A formula that uses variables cannot be reduced to one number, so it
                        // gets a table of values over the configured X and Y ranges instead.
                        if (FunctionF.HasVariables())
                        {
                            ShowResults();
                        }
                        else
                        {
                            // A formula without variables is computed off the UI thread, and the
                            // continuation is marshalled back to the captured synchronization
                            // context so ShowResult can touch controls. A faulted task is dropped
                            // silently, so a failed computation shows nothing.
                            Task.Factory.StartNew<double>(() => FunctionF.Compute()).
                                ContinueWith((task) =>
                                {
                                    if (!task.IsFaulted && task.Exception == null
                                        && task.IsCompleted)
                                    {
                                        ShowResult(task.Result);
                                    }
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                    }
                    else
                    {
                        // lastSelectedFunction is remembered so that Show reselects the same slot
                        // next time.
                        if (radiofX.IsChecked)
                        {
                            lastSelectedFunction = SelectedFunction.X;
                        }
                        else if (radiofY.IsChecked)
                        {
                            lastSelectedFunction = SelectedFunction.Y;
                        }
                        else if (radiofZ.IsChecked)
                        {
                            lastSelectedFunction = SelectedFunction.Z;
                        }
                        // Empty slots produce null, so the game receives null for graph slots with
                        // no formula.
                        Graph3DGame.Current.CurrentFunctionF = FunctionF;
                        Graph3DGame.Current.CurrentFunctionG = FunctionG;
                        Graph3DGame.Current.CurrentFunctionH = FunctionH;
                        Hide();
                    }
                }
            }
        }

        /// <summary>
        /// With options shown, the editor gives up its third row to the options panel. The action
        /// buttons are only shown for cartesian input.
        /// </summary>
        private void SetOptionsVisibility(bool visible)
        {
            if (visible)
                Grid.SetRowSpan(gridRoot, container, 2);
            else
                Grid.SetRowSpan(gridRoot, container, 3);

            stackOptions.Visible = visible;
            cmdSimplify.Visible = visible && radioCartesian.IsChecked;
            cmdDifferentiateX.Visible = visible && radioCartesian.IsChecked;
            cmdDifferentiateY.Visible = visible && radioCartesian.IsChecked;
            // Setting IsChecked raises CheckedChanged, which calls this method again with the same
            // value. The second call only repeats the same assignments.
            chkOptions.IsChecked = visible;
            // Asks the container to update after its row span changed.
            container.Invalidate();
        }
        /// <summary>
        /// Routes a keypad press into the focused expression. Function keys insert structured
        /// functions, and the other keys clear, delete, move the cursor or insert one character.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {
            // Radio and check buttons are mode toggles, not input keys, so they never insert text.
            if (!(sender is RadioButton) && !(sender is CheckButton))
            {
                Button b = sender as Button;
                if (b != null && container.Expression != null)
                {
                    // Input goes to whichever expression currently holds focus, which can be a
                    // nested part such as an exponent or root, not just the top-level container.
                    var ex = InputExtensions.GetFocusedExpression();
                    if (ex != null)
                    {
                        var te = ex.AsText();
                        // Function keys are matched by their visible label. Image-only keys (div,
                        // sqrt, root) have an empty label and fall through to the InputText
                        // checks.
                        if ((ButtonType)b.Tag == ButtonType.Function)
                        {
                            if (te != null)
                            {
                                switch (b.Text)
                                {
                                    case "sin":
                                        // Example: with hyp checked, "sin" inserts sinh, and with
                                        // 2nd on, the "asin" key inserts the inverse hyperbolic
                                        // sine.
                                        if (IsHyperbolic) te.InsertSinh();
                                        else te.InsertSin();
                                        break;
                                    case "cos":
                                        if (IsHyperbolic) te.InsertCosh();
                                        else te.InsertCos();
                                        break;
                                    case "tan":
                                        if (IsHyperbolic) te.InsertTanh();
                                        else te.InsertTan();
                                        break;
                                    case "cot":
                                        if (IsHyperbolic) te.InsertCoth();
                                        else te.InsertCot();
                                        break;
                                    case "asin":
                                        if (IsHyperbolic) te.InsertASinh();
                                        else te.InsertASin();
                                        break;
                                    case "acos":
                                        if (IsHyperbolic) te.InsertACosh();
                                        else te.InsertACos();
                                        break;
                                    case "atan":
                                        if (IsHyperbolic) te.InsertATanh();
                                        else te.InsertATan();
                                        break;
                                    case "acot":
                                        if (IsHyperbolic) te.InsertACoth();
                                        else te.InsertACot();
                                        break;
                                    case "abs":
                                        te.InsertAbs();
                                        break;
                                    case "ln":
                                        te.InsertLn();
                                        break;
                                    case "log":
                                        te.InsertLog();
                                        break;
                                    case "!":
                                        te.Insert('!');
                                        break;
                                    default:

                                        if (b.InputText == "sqrt")
                                            te.InsertSqrt();
                                        else if (b.InputText == "root")
                                            te.InsertRoot();
                                        else if (b.InputText == "div")
                                            te.InsertDiv();

                                        break;
                                }
                            }
                        }
                        else
                        {
                            switch (b.Text)
                            {
                                case "AC":
                                    // AC clears only the expression currently in the container.
                                    // The other two formula slots keep their contents.
                                    if (container.Expression != null)
                                    {
                                        container.Expression.Clear();
                                        container.Expression.Reset();
                                        container.Expression.Focus();
                                        container.ResetScrollOffset();
                                    }
                                    break;
                                case "DEL":
                                    // When the focused expression is not a text expression, AsText
                                    // yields null and DEL does nothing.
                                    if (te != null)
                                        te.Remove(false);
                                    break;
                                case "<":
                                    // Cursor moves go through InputExtensions and do not need te,
                                    // so they work whatever kind of expression has focus.
                                    InputExtensions.CursorLeft();
                                    break;

                                case ">":
                                    InputExtensions.CursorRight();
                                    break;
                                default:
                                    // The last fallback inserts the first character of InputText,
                                    // or of the label when InputText is empty. That gives '*' for
                                    // the × key, '7' for a digit, '.' for the point and 'u' for
                                    // the relabelled x key.
                                    if (te != null)
                                    {
                                        // The power keys are told apart by InputText, because all
                                        // three and the x variable key share the label "x".
                                        if (b.InputText == "^" && b.Text == "x")
                                            te.InsertExponent(string.Empty);
                                        else if (b.InputText == "^2" && b.Text == "x")
                                            te.InsertExponent("2");
                                        else if( b.InputText == "^3" && b.Text == "x")
                                            te.InsertExponent("3");
                                        else if (b.InputText == "PI")
                                            te.Insert('π');
                                        else te.Insert((string.IsNullOrEmpty(b.InputText) ? b.Text : b.InputText)[0]);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applied to every registered keypad button. Buttons created outside AddButton, such as
        /// hyp and 2nd, are not in shiftButtons and are never hidden.
        /// </summary>
        private void OnShiftChanged(bool shift)
        {
            foreach (var item in shiftButtons)
            {

                // Example: with shift true, sin (false) hides, asin (true) shows and the digits
                // (null) stay visible.
                if (item.Value == true)
                    item.Key.Visible = shift;
                else if (item.Value == false)
                    item.Key.Visible = !shift;
                else if (item.Value == null)
                    item.Key.Visible = true;
            }
        }

        /// <summary>
        /// Parses a stored formula back into an editable expression. Any parse failure yields an
        /// empty one.
        /// </summary>
        private static TextExpression TryParseOrEmpty(string function)
        {
            try
            {
                MathParser parser = new MathParser();
                return parser.Parse(function).ToTextExpression();
            }
            catch
            {
                return new TextExpression();
            }
        }

        /// <summary>
        /// The type comes from the stored F function. With no function the screen falls back to
        /// cartesian. SetFunctionType clears the slots before they are refilled from the stored
        /// strings.
        /// </summary>
        private void RefreshFunction()
        {
            if (FunctionF == null)
                type = FunctionType.Cartesian;
            else
            {
                type = FunctionF.GetFnType();
            }
            SetFunctionType(type);
            if (Type == FunctionType.Cartesian)
            {
                // Each cartesian slot is refilled from the Z string of its own function: F, G or
                // H.
                if (FunctionF != null && !FunctionF.IsEmpty())
                {
                    // Strings that fail to parse become an empty expression instead of raising an
                    // error.
                    textExpressionX = TryParseOrEmpty(FunctionF.GetZFnString());
                }
                else if (textExpressionX != null)
                {
                    // A missing or empty function clears the existing object instead of replacing
                    // it, so a container already pointing at it keeps a valid reference.
                    textExpressionX.Clear();
                }
                else textExpressionX = new TextExpression();
                if (FunctionG != null && !FunctionG.IsEmpty())
                {
                    textExpressionY = TryParseOrEmpty(FunctionG.GetZFnString());
                }
                else if (textExpressionY != null)
                {
                    textExpressionY.Clear();
                }
                else textExpressionY = new TextExpression();
                if (FunctionH != null && !FunctionH.IsEmpty())
                {
                    textExpressionZ = TryParseOrEmpty(FunctionH.GetZFnString());
                }
                else if (textExpressionZ != null)
                {
                    textExpressionZ.Clear();
                }
                else textExpressionZ = new TextExpression();
            }
            else
            {
                // Non-cartesian input comes entirely from F's three component strings.
                if (FunctionF != null)
                {
                    textExpressionX = TryParseOrEmpty(FunctionF.GetXFnString());
                    textExpressionY = TryParseOrEmpty(FunctionF.GetYFnString());
                    textExpressionZ = TryParseOrEmpty(FunctionF.GetZFnString());
                }
                else
                {
                    // Relies on the text expressions already existing, which they do from the
                    // constructor onward.
                    textExpressionX.Clear();
                    textExpressionY.Clear();
                    textExpressionZ.Clear();
                }
            }
        }

        /// <summary>
        /// Calculator mode forces cartesian and a single visible slot, the first one. Visualize
        /// mode shows all three slots and the type selector again.
        /// </summary>
        private void OnAppModeChanged()
        {
            // The options row is closed first so the container is back to three rows before slots
            // are hidden or shown.
            SetOptionsVisibility(false);
            switch (Mode)
            {
                case AppMode.Calculate:
                    // Switching to calculator from parametric or spherical clears all slots
                    // through SetFunctionType.
                    if (Type != FunctionType.Cartesian)
                        SetFunctionType(FunctionType.Cartesian);
                    radioModeCalculate.IsChecked = true;
                    radioParametrical.Visible = false;
                    radioCartesian.Visible = false;
                    radioSpherical.Visible = false;
                    lblResult.Visible = true;
                    // If radiofX was already checked, no selection event fires, so the container
                    // is pointed at slot X explicitly below.
                    radiofX.IsChecked = true;
                    radiofX.Visible = true;
                    radiofY.Visible = false;
                    radiofZ.Visible = false;
                    container.Expression = textExpressionX;
                    textExpressionX.Focus();
                    break;

                case AppMode.Visualize:
                    radioModeVisualize.IsChecked = true;
                    radioParametrical.Visible = true;
                    radioCartesian.Visible = true;
                    radioSpherical.Visible = true;
                    lblResult.Visible = false;
                    // Re-applying a non-cartesian type clears all slots through SetFunctionType.
                    if (Type != FunctionType.Cartesian)
                        SetFunctionType(type);
                    radiofX.Visible = true;
                    radiofY.Visible = true;
                    radiofZ.Visible = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors the unit into the radios. The radio handler then assigns the same value back,
        /// which the setter ignores.
        /// </summary>
        private void OnAngleMeasurementChanged()
        {
            switch (AngleMeasurement)
            {
                case AngleMeasurement.Degree:
                    radioCalcModeDEG.IsChecked = true;
                    break;

                case AngleMeasurement.Radian:
                    radioCalcModeRAD.IsChecked = true;
                    break;

                case AngleMeasurement.Gradian:
                    radioCalcModeGRA.IsChecked = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Evaluates a range field with the current angle unit. It returns false for invalid or
        /// failing input, and for values ≤ 0 when greaterZero is set. value stays NaN unless a
        /// parse succeeds.
        /// </summary>
        private bool TryGetRangeItem(TextExpression textBox, out double value, bool greaterZero)
        {
            value = Double.NaN;
            try
            {
                if (textBox.Validate())
                {
                    MathParser parser = new MathParser();
                    value = parser.Parse(textBox.ToString()).Calculate(new ExpressionParameters(AngleMeasurement));
                    if (greaterZero && value <= 0)
                        return false;
                    return true;
                }
            }
            catch
            { }
            return false;
        }

        #region Update / Draw
        public override void Update(GameTime gameTime)
        {
            var value = fadeAnimation.GetCurrentValue();

            // Layout is only touched when the animation value moves. lastValue starts at NaN, and
            // NaN never compares equal, so the first frame always applies.
            if (value != lastValue)
            {
                // value runs from 0 (editor shown) to 1 (results shown). At 1 the editor grids
                // slide 450 px left to x = -435 and fade to half alpha, while the results grid
                // fades in.
                gridRoot.Left = 15f - 450f * value;
                gridMode.Left = 15f - 450f * value;
                gridRoot.Alpha = 1f - 0.5f * value;
                gridMode.Alpha = 1f - 0.5f * value;
                gridResults.Alpha = value;

                lastValue = value;
            }

            base.Update(gameTime);
        }
        #endregion

        /// <summary>
        /// Disables the editor, shows the table instead of the single-value label, starts the fade
        /// towards 1 and builds the rows.
        /// </summary>
        private void ShowResults()
        {
            gridRoot.Enabled = false;
            gridMode.Enabled = false;
            dataGridResults.Visible = true;
            lblResult.Visible = false;

            // From and To are set on every call because HideResults reverses them.
            fadeAnimation.From = 0f;
            fadeAnimation.To = 1f;
            fadeAnimation.Begin();

            double fromX = -Settings.Current.RangeX;
            double toX = Settings.Current.RangeX;
            // The step is fixed at 1, so a non-integer range stops short of its end. With RangeX
            // 2.3, x runs about -2.3, -1.3, -0.3, 0.7 and 1.7.
            double stepX = 1;
            double fromY = -Settings.Current.RangeY;
            double toY = Settings.Current.RangeY;
            double stepY = 1;

            #region Algo
            // The table is built on a worker task. Both loops step by 1 from -Range to +Range
            // inclusive, so a range of 2 gives x in {-2,-1,0,1,2} and 5 × 5 = 25 rows. The swaps
            // keep the loops finite when a negative range is configured.
            Task.Factory.StartNew<DataGridItem[]>(() =>
            {
                if (fromX > toX)
                    Helper.Swap(ref fromX, ref toX);
                if (fromY > toY)
                    Helper.Swap(ref fromY, ref toY);

                var list = new List<DataGridItem>();
                int c = 0;
                for (var y = fromY; y <= toY; y += stepY)
                {
                    for (var x = fromX; x <= toX; x += stepX)
                    {
                        // Cells are left empty here. dataGridResults_LoadItem fills them when the
                        // grid loads each row, so Z is computed lazily per visible item.
                        list.Add(new DataGridItem(new string[3]) { X = x, Y = y });
                        c++;
                    }
                }
                return list.ToArray();
            }).ContinueWith(task =>
            {
                // The grid's items are replaced on the UI thread, one table at a time.
                dataGridResults.Items.Clear();
                dataGridResults.Items.AddRange(task.Result);
                // Refresh makes the grid load the new rows, which raises LoadItem to fill their
                // cells.
                dataGridResults.Refresh();
            }, TaskScheduler.FromCurrentSynchronizationContext());
            #endregion
        }

        /// <summary>
        /// The result is shown with the invariant culture, so it is independent of the device
        /// locale.
        /// </summary>
        private void ShowResult(double result)
        {
            gridRoot.Enabled = false;
            gridMode.Enabled = false;

            fadeAnimation.From = 0f;
            fadeAnimation.To = 1f;
            fadeAnimation.Begin();

            // Hides the table so only the single number shows in the overlay.
            dataGridResults.Visible = false;
            lblResult.Visible = true;
            lblResult.Text = result.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats with a fixed number of decimals, then cuts the string to maxLength characters,
        /// so large values lose trailing digits and are not rounded. For example, 12345.678 with 2
        /// decimals and a limit of 7 gives "12345.6". NaN is shown as "n.def.".
        /// </summary>
        private static string FormatNumber(double value, int decimalPlaces, int maxLength)
        {
            string retVal = string.Empty;
            if (double.IsNaN(value))
                retVal = "n.def.";
            else
            {
                // For 2 decimal places the built format is "{0:f2}", so -2.5 becomes "-2.50".
                retVal = string.Format(CultureInfo.InvariantCulture, "{0:f" + decimalPlaces + "}", value);
                if (retVal.Length > maxLength)
                {
                    retVal = retVal.Substring(0, maxLength);
                }
            }
            return retVal;
        }

        private void dataGridResults_LoadItem(object sender, LoadItemEventArgs e)
        {
            try
            {
                // X and Y get 2 decimals cut to 7 characters, and Z gets 3 decimals cut to 14.
                e.Item.Cells[0] = FormatNumber(e.Item.X, 2, 7);
                e.Item.Cells[1] = FormatNumber(e.Item.Y, 2, 7);
                // Z is computed at row-load time from the current FunctionF. If FunctionF is
                // replaced before rows load, they show values of the new formula. Any exception
                // leaves the Z cell empty.
                e.Item.Cells[2] = FormatNumber(FunctionF.Compute(e.Item.X, e.Item.Y), 3, 14);
            }
            catch { }
        }

        /// <summary>
        /// The fade goes from 1 to 0. Update then slides the editor back, and the results grid is
        /// made transparent without becoming invisible.
        /// </summary>
        private void HideResults()
        {
            // Input is re-enabled at once, while the overlay still fades out over the 150 ms
            // animation.
            gridRoot.Enabled = true;
            gridMode.Enabled = true;

            fadeAnimation.From = 1f;
            fadeAnimation.To = 0f;
            fadeAnimation.Begin();
        }
    }
}
