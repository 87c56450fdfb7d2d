/*
 * Builds the on-screen options panel of a 3D graph viewer and keeps its controls in step with the
 * game and the stored settings. Initialize lays out a two-row, four-column grid and calls
 * AddGraphPanel and AddRangePanel to create the per-function alpha bars and the X, Y and Z range
 * bars. It then adds a bottom row with contour, default and auto Z-axis buttons. Three radio
 * buttons choose which of f, g or h the solid alpha, wire alpha and contour controls edit.
 * OnSelectedFunctionChanged copies that function's values from Graph3DGame.Current into those
 * controls, and the controls' handlers write changes back to the same function. Range bars move in
 * ten steps of 0.1, which GetRange and GetTrackValue map to and from the half-widths stored in
 * Settings.Current.
 */
using WPFLight.Components;
using Graph3D.Resources;
using Microsoft.Xna.Framework;
using xFunc.Maths.Renderer;
using Rectangle = WPFLight.Components.Rectangle;

namespace Graph3D.Views
{
    /// <summary>
    /// The control fields below are created in AddGraphPanel and AddRangePanel, so they stay null
    /// until Initialize has called those two methods.
    /// </summary>
    public class OptionsView : Grid
    {
        /// <summary>
        /// Shows and edits the contour flag of whichever function is selected; its state is
        /// reloaded from the game on each function switch.
        /// </summary>
        private CheckButton chkContour;

        /// <summary>
        /// The three function selectors share the group name FUNCTION_OPTION. Every handler in this
        /// class tests them in X, Y, Z order, acts on the first one checked, and does nothing if
        /// none is checked.
        /// </summary>
        private RadioButton cmdfX;
        private RadioButton cmdfY;
        private RadioButton cmdfZ;

        /// <summary>
        /// Show the current half-width of each axis range, written by the UpdateRange methods as
        /// "-/+ n".
        /// </summary>
        private Label lblRangeX;
        private Label lblRangeY;
        private Label lblRangeZ;

        /// <summary>
        /// Range bars run from 0 to 1 and are snapped to steps of 0.1; each step stands for one
        /// entry of the GetRange table.
        /// </summary>
        private TrackBar trackBarRangeX;
        private TrackBar trackBarRangeY;
        private TrackBar trackBarRangeZ;

        /// <summary>
        /// Solid and wire alpha bars are shared by f, g and h; their values are reloaded from the
        /// game whenever the selection changes.
        /// </summary>
        private TrackBar trackBarSolidAlpha;
        private TrackBar trackBarWireAlpha;

        /// <summary>
        /// Caption alpha is a single value for the whole game, not a per-function value.
        /// </summary>
        private TrackBar trackBarCaptionAlpha;

        /// <summary>
        /// graphPanel sits in column 1 and rangePanel in column 2 of the top row.
        /// </summary>
        private StackPanel graphPanel;
        private StackPanel rangePanel;

        public OptionsView(Game game, Control parent)
            : base(game, parent)
        {
            this.Background = Color.Black * 0.35f;
            this.BorderThickness = new Thickness(1);
            this.BorderColor = Color.White * 0.3f;
            // Fixed size of 800 by 295. The two pixel columns (100 and 10) and the 74-pixel bottom
            // row are carved out of this, and the star tracks share the rest.
            this.Width = 800;
            this.Height = 295;
            this.Margin = new Thickness(10, 85, 10, 10);
        }

        public override void Initialize()
        {
            // Setting up the input panel grid
            RowDefinitions.Add(RowDefinition.Star);
            // Row 0 takes the remaining height for the panels; row 1 is a fixed 74 pixels for the
            // buttons.
            RowDefinitions.Add(new RowDefinition(new GridLength(74, GridUnitType.Pixel)));

            // Column 0 (100 px) holds the function radio buttons, and columns 1 and 2 split the
            // rest evenly between the alpha and range panels. Column 3 is a 10 px right gutter.
            ColumnDefinitions.Add(new ColumnDefinition(new GridLength(100, GridUnitType.Pixel)));
            ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            ColumnDefinitions.Add(new ColumnDefinition(new GridLength(10, GridUnitType.Pixel)));

            // These must run first, because the code after base.Initialize reads
            // trackBarRangeX/Y/Z, trackBarCaptionAlpha and cmdfX, which only these two methods
            // create.
            this.AddGraphPanel();
            this.AddRangePanel();

            #region Options buttons panel

            // The bottom row spans both star columns and lays its buttons out left to right.
            StackPanel optionsPanel = new StackPanel(base.Game, this)
            {
                Margin = new Thickness(5, 10, 10, 5),
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            Grid.SetColumn(this, optionsPanel, 1);
            Grid.SetColumnSpan(this, optionsPanel, 2);
            Grid.SetRow(this, optionsPanel, 1);
            this.Children.Add(optionsPanel);

            #region Contour checkbutton

            this.chkContour = new CheckButton(base.Game, optionsPanel, Fonts.Large)
            {
                Text = "CONTOUR",
                DrawOrder = 6,
                Margin = new Thickness(3),
                Width = 150,
                FontScale = 0.35f,
                Background = new Color(0.4f, 0.4f, 0.4f, 0.8f),
                Foreground = Color.White,
                CheckedBackground = Color.Green,
                CheckedForeground = Color.White
            };
            // Writes the checkbox state into the contour flag of the selected function only; the
            // other two functions keep their own flags.
            this.chkContour.CheckedChanged += delegate
            {
                if (this.cmdfX.IsChecked)
                    Graph3DGame.Current.IsContourEnabledF = this.chkContour.IsChecked;
                else if (this.cmdfY.IsChecked)
                    Graph3DGame.Current.IsContourEnabledG = this.chkContour.IsChecked;
                else if (this.cmdfZ.IsChecked)
                    Graph3DGame.Current.IsContourEnabledH = this.chkContour.IsChecked;
            };
            optionsPanel.Children.Add(this.chkContour);

            #endregion

            #region Default button

            // Declared separately so the Click handler can be attached after the button is created
            // inside Children.Add.
            Button defaultButton;
            optionsPanel.Children.Add(defaultButton = new Button(base.Game, optionsPanel, Fonts.Large)
            {
                Text = "DEFAULT",
                DrawOrder = 6,
                Margin = new Thickness(3),
                Width = 125,
                FontScale = 0.35f,
                Background = new Color(0.4f, 0.4f, 0.4f, 0.8f),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Foreground = Color.White
            });
            // Resets only the three alpha bars to the Settings defaults. The per-function solid
            // and wire values reach the game through the bars' ValueChanged handlers, which target
            // the selected function.
            defaultButton.Click += delegate
            {
                this.trackBarSolidAlpha.Value = Settings.DEFAULT_SOLID_ALPHA;
                this.trackBarWireAlpha.Value = Settings.DEFAULT_WIRE_ALPHA;
                this.trackBarCaptionAlpha.Value = Settings.DEFAULT_CAPTION_ALPHA;
            };

            #endregion

            #region Autorange checkbutton

            // The left margin of 218 pushes this button away from the CONTOUR and DEFAULT buttons
            // on the same row.
            CheckButton chkAutoRange = new CheckButton(base.Game, optionsPanel, Fonts.Large)
            {
                Text = "AUTO Z-AXIS",
                Margin = new Thickness(218, 3, 3, 3),
                Width = 175,
                FontScale = 0.35f,
                Style = Styles.ToggleGreenStyle
            };
            // With auto range on, the Z range bar is disabled so its manual value cannot be moved.
            // The flag is written to Settings first, and only then is the game asked to reload its
            // ranges.
            chkAutoRange.CheckedChanged += delegate
            {
                this.trackBarRangeZ.Enabled = !chkAutoRange.IsChecked;
                Settings.Current.AutoRange = chkAutoRange.IsChecked;
                Graph3DGame.Current.LoadRangeSettings();
            };
            optionsPanel.Children.Add(chkAutoRange);

            #endregion

            #endregion

            // Child controls are initialized here; the initial values below are pushed only
            // afterwards.
            base.Initialize();

            // Converts each stored range back to a bar position; for example, RangeX 50 gives 0.4.
            // A stored value outside the GetRange table gives 0, which UpdateRangeX then turns
            // into a range of 1 and saves back to Settings.
            this.trackBarRangeX.Value = this.GetTrackValue(Settings.Current.RangeX);
            this.trackBarRangeY.Value = this.GetTrackValue(Settings.Current.RangeY);
            this.trackBarRangeZ.Value = this.GetTrackValue(Settings.Current.RangeZ);
            // Called directly so the labels and Settings are refreshed even if assigning Value
            // raises no ValueChanged. Trace: 0.4 gives step 4, range 50 and the label "-/+ 50".
            this.UpdateRangeX();
            this.UpdateRangeY();
            this.UpdateRangeZ();

            this.trackBarCaptionAlpha.Value = Settings.Current.CaptionAlpha;
            // Restores the saved auto Z-axis choice; the Z bar's Enabled state is set by the
            // CheckedChanged handler, not here.
            chkAutoRange.IsChecked = Settings.Current.AutoRange;

            // Selects f(x,y) last, so that its CheckedChanged handler, which calls
            // OnSelectedFunctionChanged, finds every control it writes already created.
            this.cmdfX.IsChecked = true;
        }

        /// <summary>
        /// Builds column 0 (function selectors) and column 1 (solid, wire and caption boxes). The
        /// solid and wire bars write to the selected function, and the caption bar writes to the
        /// game as a whole.
        /// </summary>
        private void AddGraphPanel()
        {
            this.graphPanel = new StackPanel(base.Game, this)
            {
                Margin = new Thickness(2)
            };
            Grid.SetColumn(this, this.graphPanel, 1);
            Grid.SetRow(this, this.graphPanel, 0);
            this.Children.Add(this.graphPanel);

            // Created with the grid as parent and placed in column 0, row 0, stacking the three
            // selectors vertically.
            StackPanel panelf = new StackPanel(base.Game, this)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Orientation = Orientation.Vertical,
                Margin = new Thickness(2, 5, 2, 5),
            };
            this.Children.Add(panelf);

            Grid.SetColumn(this, panelf, 0);
            Grid.SetRow(this, panelf, 0);

            // All three selectors are styled alike and differ only in text and field; each
            // CheckedChanged reloads the shared alpha bars and contour box.
            this.cmdfX = new RadioButton(base.Game, panelf, Fonts.Large)
            {
                GroupName = "FUNCTION_OPTION",
                Text = "f(x,y)",
                DrawOrder = 6,
                Margin = new Thickness(2),
                Height = 50,
                FontScale = 0.35f,
                Background = new Color(0.5f, 0.5f, 0.5f, 0.8f),
                Foreground = Color.White,
                CheckedBackground = Color.White * .8f,
                CheckedForeground = Color.Black,
                BorderThickness = new Thickness(0),
            };
            this.cmdfX.CheckedChanged += delegate
            {
                this.OnSelectedFunctionChanged();
            };
            panelf.Children.Add(this.cmdfX);

            this.cmdfY = new RadioButton(base.Game, panelf, Fonts.Large)
            {
                GroupName = "FUNCTION_OPTION",
                Text = "g(x,y)",
                DrawOrder = 6,
                Margin = new Thickness(2),
                Height = 50,
                FontScale = 0.35f,
                Background = new Color(0.5f, 0.5f, 0.5f, 0.8f),
                Foreground = Color.White,
                CheckedBackground = Color.White * .8f,
                CheckedForeground = Color.Black,
                BorderThickness = new Thickness(0),
            };
            this.cmdfY.CheckedChanged += delegate
            {
                this.OnSelectedFunctionChanged();
            };
            panelf.Children.Add(this.cmdfY);

            this.cmdfZ = new RadioButton(base.Game, panelf, Fonts.Large)
            {
                GroupName = "FUNCTION_OPTION",
                Text = "h(x,y)",
                DrawOrder = 6,
                Margin = new Thickness(2),
                Height = 50,
                FontScale = 0.35f,
                Background = new Color(0.5f, 0.5f, 0.5f, 0.8f),
                Foreground = Color.White,
                CheckedBackground = Color.White * .8f,
                CheckedForeground = Color.Black,
                BorderThickness = new Thickness(0),
            };
            this.cmdfZ.CheckedChanged += delegate
            {
                this.OnSelectedFunctionChanged();
            };
            panelf.Children.Add(this.cmdfZ);

            // Three stacked 70-pixel boxes, each holding a label at the left and a track bar from
            // Left 170 on the right.
            Rectangle solidPanel = new Rectangle(base.Game, this.graphPanel)
            {
                Background = new Color(0.2f, 0.2f, 0.2f, 0.4f),
                BorderColor = new Color(1, 1, 1, 0.1f),
                BorderThickness = new Thickness(1),
                Height = 70,
                Margin = new Thickness(3)
            };
            graphPanel.Children.Add(solidPanel);

            Rectangle wirePanel = new Rectangle(base.Game, this.graphPanel)
            {
                Background = new Color(0.2f, 0.2f, 0.2f, 0.4f),
                BorderColor = new Color(1, 1, 1, 0.1f),
                BorderThickness = new Thickness(1),
                Height = 70,
                Margin = new Thickness(3)
            };
            graphPanel.Children.Add(wirePanel);

            Rectangle captionPanel = new Rectangle(base.Game, this.graphPanel)
            {
                Background = new Color(0.2f, 0.2f, 0.2f, 0.4f),
                BorderColor = new Color(1, 1, 1, 0.1f),
                BorderThickness = new Thickness(1),
                Height = 70,
                Margin = new Thickness(3)
            };
            graphPanel.Children.Add(captionPanel);

            #region Caption alpha controls

            // Alpha bar capped at 1 and placed to the right of the CAPTION label.
            this.trackBarCaptionAlpha = new TrackBar(base.Game, captionPanel, Fonts.Large)
            {
                MaxValue = 1,
                Width = 140,
                Height = 40,
                Left = 170,
                Top = 15
            };
            // Initial value from Settings; Initialize sets it again after base.Initialize.
            this.trackBarCaptionAlpha.Value = Settings.Current.CaptionAlpha;
            // Caption alpha goes straight to the game, independent of the selected function.
            this.trackBarCaptionAlpha.ValueChanged += delegate
            {
                Graph3DGame.Current.CaptionAlpha = this.trackBarCaptionAlpha.Value;
            };
            captionPanel.Children.Add(this.trackBarCaptionAlpha);

            Label lblCaption = new Label(base.Game, captionPanel, Fonts.Large)
            {
                Left = 10,
                Top = 15,
                Width = 300,
                Height = 55,
                FontScale = 0.4f,
                Foreground = new Color(255, 255, 255),
                Text = "CAPTION"
            };
            captionPanel.Children.Add(lblCaption);

            #endregion

            #region Solid alpha controls

            this.trackBarSolidAlpha = new TrackBar(base.Game, solidPanel, Fonts.Large)
            {
                MaxValue = 1,
                Width = 140,
                Height = 40,
                Left = 170,
                Top = 15
            };
            // Solid alpha goes to the selected function only; with no selector checked, the value
            // is not stored anywhere.
            this.trackBarSolidAlpha.ValueChanged += delegate
            {
                if (this.cmdfX.IsChecked)
                    Graph3DGame.Current.SolidAlphaF = this.trackBarSolidAlpha.Value;
                else if (this.cmdfY.IsChecked)
                    Graph3DGame.Current.SolidAlphaG = this.trackBarSolidAlpha.Value;
                else if (this.cmdfZ.IsChecked)
                    Graph3DGame.Current.SolidAlphaH = this.trackBarSolidAlpha.Value;
            };
            solidPanel.Children.Add(this.trackBarSolidAlpha);

            #endregion

            #region Wire alpha controls

            this.trackBarWireAlpha = new TrackBar(base.Game, wirePanel, Fonts.Large)
            {
                MaxValue = 1,
                Width = 140,
                Height = 40,
                Left = 170,
                Top = 15
            };
            // Same routing as the solid bar, here for the wire alpha of f, g or h.
            this.trackBarWireAlpha.ValueChanged += delegate
            {
                if (this.cmdfX.IsChecked)
                    Graph3DGame.Current.WireAlphaF = this.trackBarWireAlpha.Value;
                else if (this.cmdfY.IsChecked)
                    Graph3DGame.Current.WireAlphaG = this.trackBarWireAlpha.Value;
                else if (this.cmdfZ.IsChecked)
                    Graph3DGame.Current.WireAlphaH = this.trackBarWireAlpha.Value;
            };
            wirePanel.Children.Add(this.trackBarWireAlpha);

            #endregion

            Label wireText = new Label(base.Game, wirePanel, Fonts.Large)
            {
                Left = 10,
                Top = 15,
                Width = 300,
                Height = 55,
                FontScale = 0.4f,
                Foreground = new Color(255, 255, 255),
                Text = "WIRE"
            };
            wirePanel.Children.Add(wireText);

            // The solid alpha box carries the caption COLOR.
            Label solidText = new Label(base.Game, solidPanel, Fonts.Large)
            {
                Left = 10,
                Top = 15,
                Width = 300,
                Height = 55,
                FontScale = 0.4f,
                Foreground = new Color(255, 255, 255),
                Text = "COLOR"
            };
            solidPanel.Children.Add(solidText);
        }

        /// <summary>
        /// Builds column 2: one box per axis, each holding an axis letter, a range bar and a label
        /// with the current half-width.
        /// </summary>
        private void AddRangePanel()
        {
            this.rangePanel = new StackPanel(base.Game, this)
            {
                Margin = new Thickness(2)
            };
            Grid.SetColumn(this, this.rangePanel, 2);
            Grid.SetRow(this, this.rangePanel, 0);
            this.Children.Add(this.rangePanel);

            #region Rectangles

            Rectangle xPanel = new Rectangle(base.Game, this.rangePanel)
            {
                Background = new Color(0.2f, 0.2f, 0.2f, 0.4f),
                BorderColor = new Color(1, 1, 1, 0.1f),
                BorderThickness = new Thickness(1),
                Height = 70,
                Margin = new Thickness(3)
            };
            rangePanel.Children.Add(xPanel);

            Rectangle yPanel = new Rectangle(base.Game, this.rangePanel)
            {
                Background = new Color(0.2f, 0.2f, 0.2f, 0.4f),
                BorderColor = new Color(1, 1, 1, 0.1f),
                BorderThickness = new Thickness(1),
                Height = 70,
                Margin = new Thickness(3)
            };
            rangePanel.Children.Add(yPanel);

            Rectangle zPanel = new Rectangle(base.Game, this.rangePanel)
            {
                Background = new Color(0.2f, 0.2f, 0.2f, 0.4f),
                BorderColor = new Color(1, 1, 1, 0.1f),
                BorderThickness = new Thickness(1),
                Height = 70,
                Margin = new Thickness(3)
            };
            rangePanel.Children.Add(zPanel);

            #endregion

            #region Trackbars

            // The bar spans 0 to 1; UpdateRangeX snaps every value to a multiple of 0.1.
            this.trackBarRangeX = new TrackBar(base.Game, xPanel, Fonts.Large)
            {
                MinValue = 0,
                MaxValue = 1,
                Width = 140,
                Height = 40,
                Left = 60,
                Top = 15
            };
            // The game reloads ranges only when the touch is released, while ValueChanged below
            // updates the label and Settings on each move, so dragging does not cause a reload per
            // step.
            this.trackBarRangeX.TouchUp += delegate
            {
                Graph3DGame.Current.LoadRangeSettings();
            };
            // Snaps the value and stores the new range. Writing Value inside UpdateRangeX may
            // raise this event again, but the snapped value maps back to the same step (0.7 gives
            // 7.0009, so step 7 again).
            this.trackBarRangeX.ValueChanged += delegate
            {
                this.UpdateRangeX();
            };
            xPanel.Children.Add(this.trackBarRangeX);

            this.trackBarRangeY = new TrackBar(base.Game, yPanel, Fonts.Large)
            {
                MinValue = 0,
                MaxValue = 1,
                Width = 140,
                Height = 40,
                Left = 60,
                Top = 15,
            };
            this.trackBarRangeY.TouchUp += delegate
            {
                Graph3DGame.Current.LoadRangeSettings();
            };
            this.trackBarRangeY.ValueChanged += delegate
            {
                this.UpdateRangeY();
            };
            yPanel.Children.Add(this.trackBarRangeY);

            this.trackBarRangeZ = new TrackBar(base.Game, zPanel, Fonts.Large)
            {
                MinValue = 0,
                MaxValue = 1,
                Width = 140,
                Height = 40,
                Left = 60,
                Top = 15,
            };
            // Same TouchUp and ValueChanged wiring as X; this bar is disabled while auto Z-axis is
            // on.
            this.trackBarRangeZ.TouchUp += delegate
            {
                Graph3DGame.Current.LoadRangeSettings();
            };
            this.trackBarRangeZ.ValueChanged += delegate
            {
                this.UpdateRangeZ();
            };
            zPanel.Children.Add(this.trackBarRangeZ);

            #endregion

            #region Labels

            Label x = new Label(base.Game, xPanel, Fonts.Large)
            {
                Left = 10,
                Top = 15,
                Width = 300,
                Height = 55,
                FontScale = 0.4f,
                Foreground = new Color(255, 255, 255),
                Text = "X"
            };
            xPanel.Children.Add(x);

            // Placeholder text, replaced by UpdateRangeX during Initialize.
            this.lblRangeX = new Label(base.Game, xPanel, Fonts.Large)
            {
                Left = 210,
                Top = 20,
                Width = 300,
                Height = 55,
                FontScale = 0.32f,
                Foreground = new Color(255, 255, 255),
                Text = "-500/+500"
            };
            xPanel.Children.Add(this.lblRangeX);

            Label y = new Label(base.Game, yPanel, Fonts.Large)
            {
                Left = 10,
                Top = 15,
                Width = 300,
                Height = 55,
                FontScale = 0.4f,
                Foreground = new Color(255, 255, 255),
                Text = "Y"
            };
            yPanel.Children.Add(y);

            this.lblRangeY = new Label(base.Game, yPanel, Fonts.Large)
            {
                Left = 210,
                Top = 20,
                Width = 300,
                Height = 55,
                FontScale = 0.32f,
                Foreground = new Color(255, 255, 255),
                Text = "-500/+500"
            };
            yPanel.Children.Add(this.lblRangeY);

            Label z = new Label(base.Game, zPanel, Fonts.Large)
            {
                Left = 10,
                Top = 15,
                Width = 300,
                Height = 55,
                FontScale = 0.4f,
                Foreground = new Color(255, 255, 255),
                Text = "Z"
            };
            zPanel.Children.Add(z);

            this.lblRangeZ = new Label(base.Game, zPanel, Fonts.Large)
            {
                Left = 210,
                Top = 20,
                Width = 300,
                Height = 55,
                FontScale = 0.32f,
                Foreground = new Color(255, 255, 255),
                Text = "-500/+500"
            };
            zPanel.Children.Add(this.lblRangeZ);

            #endregion
        }

        /// <summary>
        /// Copies the selected function's wire alpha, solid alpha and contour flag from the game
        /// into the shared controls, so later edits start from that function's values. The
        /// controls' own handlers route to the same selected function, so any write-back they cause
        /// stores the value just read.
        /// </summary>
        private void OnSelectedFunctionChanged()
        {
            if (this.cmdfX.IsChecked)
            {
                this.trackBarWireAlpha.Value = Graph3DGame.Current.WireAlphaF;
                this.trackBarSolidAlpha.Value = Graph3DGame.Current.SolidAlphaF;
                this.chkContour.IsChecked = Graph3DGame.Current.IsContourEnabledF;
            }
            else if (this.cmdfY.IsChecked)
            {
                this.trackBarWireAlpha.Value = Graph3DGame.Current.WireAlphaG;
                this.trackBarSolidAlpha.Value = Graph3DGame.Current.SolidAlphaG;
                this.chkContour.IsChecked = Graph3DGame.Current.IsContourEnabledG;
            }
            else if (this.cmdfZ.IsChecked)
            {
                this.trackBarWireAlpha.Value = Graph3DGame.Current.WireAlphaH;
                this.trackBarSolidAlpha.Value = Graph3DGame.Current.SolidAlphaH;
                this.chkContour.IsChecked = Graph3DGame.Current.IsContourEnabledH;
            }
        }

        /// <summary>
        /// Maps a step index from 0 to 9 to a range half-width: 1, 5, 10, 20, 50, 100, 500, 1000,
        /// 5000 or 10000. For example, step 6 gives 500. Any other input is returned as it is.
        /// </summary>
        private int GetRange(int value)
        {
            if (value == 0)
                value = 1;
            else if (value == 1)
                value = 5;
            else if (value == 2)
                value = 10;
            else if (value == 3)
                value = 20;
            else if (value == 4)
                value = 50;
            else if (value == 5)
                value = 100;
            else if (value == 6)
                value = 500;
            else if (value == 7)
                value = 1000;
            else if (value == 8)
                value = 5000;
            else if (value == 9)
                value = 10000;
            return value;
        }

        /// <summary>
        /// Inverse of GetRange: each of the ten table values becomes its bar position, its step
        /// times 0.1, so 1000 gives 0.7. Any value not in the table gives 0, the position of range
        /// 1.
        /// </summary>
        private float GetTrackValue(int value)
        {
            float position = 0;
            if (value == 1)
                position = 0f;
            else if (value == 5)
                position = 0.1f;
            else if (value == 10)
                position = 0.2f;
            else if (value == 20)
                position = 0.3f;
            else if (value == 50)
                position = 0.4f;
            else if (value == 100)
                position = 0.5f;
            else if (value == 500)
                position = 0.6f;
            else if (value == 1000)
                position = 0.7f;
            else if (value == 5000)
                position = 0.8f;
            else if (value == 10000)
                position = 0.9f;
            return position;
        }

        private void UpdateRangeX()
        {
            // Snaps the track value down to a whole step of 0.1 and turns it into a step index
            // from 0 to 10 (the small addition keeps 0.7f, a float just under 0.7, on step 7).
            // For example, 0.47 gives 4. The bar is then set to 0.4 and GetRange(4) gives 50, so
            // the label reads "-/+ 50".
            int step = (int)(this.trackBarRangeX.Value * 10 + 0.001f);
            this.trackBarRangeX.Value = step * 0.1f;
            int x = this.GetRange(step);
            // n0 adds group separators for the current culture, so 10000 shows as "-/+ 10,000"
            // under an English culture.
            this.lblRangeX.Text = "-/+ " + x.ToString("n0");
            // Stored on every change; the game reloads ranges on TouchUp or when the auto Z-axis
            // button changes.
            Settings.Current.RangeX = x;
        }

        /// <summary>
        /// Same steps as UpdateRangeX for the Y bar. For example, 0.93 gives 9.301, so step 9, bar
        /// 0.9, range 10000 and the label "-/+ 10,000".
        /// </summary>
        private void UpdateRangeY()
        {
            int step = (int)(this.trackBarRangeY.Value * 10 + 0.001f);
            this.trackBarRangeY.Value = step * 0.1f;
            int y = this.GetRange(step);
            this.lblRangeY.Text = "-/+ " + y.ToString("n0");
            Settings.Current.RangeY = y;
        }

        /// <summary>
        /// Same steps for the Z bar. For example, 0.15 gives 1.501, so step 1, bar 0.1 and range 5.
        /// </summary>
        private void UpdateRangeZ()
        {
            int step = (int)(this.trackBarRangeZ.Value * 10 + 0.001f);
            this.trackBarRangeZ.Value = step * 0.1f;
            int z = this.GetRange(step);
            this.lblRangeZ.Text = "-/+ " + z.ToString("n0");
            Settings.Current.RangeZ = z;
        }
    }
}
