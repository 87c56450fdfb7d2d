/*
 * Lays out an on-screen keyboard for entering a name. A root grid of six rows holds a text box in
 * row 0 and, in rows 1 to 5, one grid per key row: the digits, the three letter rows and a single
 * wide bottom key. Each key row is filled by the same kind of loop, which creates a button per
 * label and puts it in the next Auto column of that row's grid. Each row grid therefore needs at
 * least as many columns as labels. The per-frame Update adds nothing to the base screen.
 */
namespace Graph3D.Screens {
    using Microsoft.Xna.Framework;
    using WPFLight;
    using WPFLight.Components;
    using xFunc.Maths;
    using xFunc.Maths.Renderer;

    public class SaveScreen : ScreenBase {

        /// <summary>
        /// Six rows: row 0 for the name box, and rows 1 to 5 for the key rows, each given to one
        /// grid below.
        /// </summary>
        private Grid gridRoot;

        /// <summary>
        /// One grid per keyboard row, each with a single row and one Auto column per key, placed in
        /// rows 1 to 5 of gridRoot.
        /// </summary>
        private Grid gridLine1;
        private Grid gridLine2;
        private Grid gridLine3;
        private Grid gridLine4;
        private Grid gridLine5;

        /// <summary>
        /// Name entry box in row 0 of gridRoot, above the keys.
        /// </summary>
        private TextBox txtName;
        private Button cmdOkay;
        private Button cmdCancel;

        public SaveScreen(Game game)
            : base(game) { }

        public override void Initialize() {
            float digitKeyWidth = 115f;
            float bottomKeyWidth = 340f;
            float letterKeyWidth = 125f;
            float buttonScale = 1f;

            this.gridRoot = new Grid(this.Game, this) {
                Margin = new Thickness(10, 50, 10, 50),
            };

            // These are the widths every key is actually built with: row 1 uses digitKeyWidth, rows
            // 2 to 4 use letterKeyWidth, and the single bottom key uses bottomKeyWidth.
            digitKeyWidth = 70f;
            letterKeyWidth = 76f;
            bottomKeyWidth = 270f;
            // FontScale applied to the Fonts.Large text of every key.
            buttonScale = 0.5f;

            this.gridRoot.Margin = new Thickness(20);
            this.gridRoot.VerticalAlignment = VerticalAlignment.Center;
            this.gridRoot.HorizontalAlignment = HorizontalAlignment.Center;
            // Row 0 gets a star weight of 1.3 and each key row a weight of 1, so the text box row
            // is sized larger than any single key row.
            this.gridRoot.RowDefinitions.Add(new RowDefinition(new GridLength(1.3f, GridUnitType.Star)));
            this.gridRoot.RowDefinitions.Add(RowDefinition.Star);
            this.gridRoot.RowDefinitions.Add(RowDefinition.Star);
            this.gridRoot.RowDefinitions.Add(RowDefinition.Star);
            this.gridRoot.RowDefinitions.Add(RowDefinition.Star);
            this.gridRoot.RowDefinitions.Add(RowDefinition.Star);
            this.Children.Add(gridRoot);

            this.txtName = new TextBox(this.Game, this.gridRoot, Fonts.Large) {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(33, 10, 300, 20),
            };
            // Grid.SetRow and Grid.SetColumn take the containing grid first, so each placement is
            // recorded against the grid the child is added to.
            Grid.SetRow(this.gridRoot, this.txtName, 0);
            Grid.SetColumn(this.gridRoot, this.txtName, 0);
            this.gridRoot.Children.Add(this.txtName);

            // Stretches horizontally and centers vertically within its gridRoot row; all five row
            // grids use the same settings.
            this.gridLine1 = new Grid(this.Game, this.gridRoot) {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Ten Auto columns, one for each digit key. The loop below puts its k-th key in column
            // k, so adding a key there also needs another column here.
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine1.ColumnDefinitions.Add(ColumnDefinition.Auto);
            Grid.SetRow(this.gridRoot, this.gridLine1, 1);
            Grid.SetColumn(this.gridRoot, this.gridLine1, 0);
            this.gridRoot.Children.Add(this.gridLine1);

            this.gridLine2 = new Grid(this.Game, this.gridRoot) {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Ten columns for Q to P.
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine2.ColumnDefinitions.Add(ColumnDefinition.Auto);
            Grid.SetRow(this.gridRoot, this.gridLine2, 2);
            Grid.SetColumn(this.gridRoot, this.gridLine2, 0);
            this.gridRoot.Children.Add(this.gridLine2);

            this.gridLine3 = new Grid(this.Game, this.gridRoot) {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Nine columns for A to L.
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine3.ColumnDefinitions.Add(ColumnDefinition.Auto);
            Grid.SetRow(this.gridRoot, this.gridLine3, 3);
            Grid.SetColumn(this.gridRoot, this.gridLine3, 0);
            this.gridRoot.Children.Add(this.gridLine3);

            this.gridLine4 = new Grid(this.Game, this.gridRoot) {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Seven columns for Z to M.
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            this.gridLine4.ColumnDefinitions.Add(ColumnDefinition.Auto);
            Grid.SetRow(this.gridRoot, this.gridLine4, 4);
            Grid.SetColumn(this.gridRoot, this.gridLine4, 0);
            this.gridRoot.Children.Add(this.gridLine4);

            this.gridLine5 = new Grid(this.Game, this.gridRoot) {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // One column for the single bottom key.
            this.gridLine5.ColumnDefinitions.Add(ColumnDefinition.Auto);
            Grid.SetRow(this.gridRoot, this.gridLine5, 5);
            Grid.SetColumn(this.gridRoot, this.gridLine5, 0);
            this.gridRoot.Children.Add(this.gridLine5);

            #region Line 1

            // i is the column index of the next key. It is reset to 0 before each row's loop
            // because every row grid numbers its columns from 0.
            int i = 0;
            // Digits in keyboard order, 1 to 9 then 0, land in columns 0 to 9.
            foreach (var key in new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" }) {
                // Every key shares this setup: a margin of 5 on each side, a white background at
                // alpha 0.1, Fonts.Large text scaled by buttonScale, and the width for its row.
                var cmd = new Button(this.Game, this.gridLine1, Fonts.Large) {
                    Text = key,
                    Margin = new Thickness(5),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = digitKeyWidth,
                    Background = new Color(1f, 1f, 1f, 0.1f),
                    FontScale = buttonScale,
                };
                Grid.SetColumn(this.gridLine1, cmd, i);
                // Row 0 is the row grid's only row; the row within gridRoot was set on gridLine1
                // itself.
                Grid.SetRow(this.gridLine1, cmd, 0);
                this.gridLine1.Children.Add(cmd);
                // Incremented after placement, so the first key takes column 0 and each next key
                // the next column.
                i++;
            }

            #endregion

            #region Line 2

            i = 0;
            // Top letter row, Q to P, in columns 0 to 9.
            foreach (var key in new string[] { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P" }) {
                var cmd = new Button(this.Game, this.gridLine2, Fonts.Large) {
                    Text = key,
                    Margin = new Thickness(5),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = letterKeyWidth,
                    Background = new Color(1f, 1f, 1f, 0.1f),
                    FontScale = buttonScale,
                };
                Grid.SetColumn(this.gridLine2, cmd, i);
                Grid.SetRow(this.gridLine2, cmd, 0);
                this.gridLine2.Children.Add(cmd);
                i++;
            }

            #endregion

            #region Line 3

            i = 0;
            // Nine letters, filling columns 0 to 8 of gridLine3.
            foreach (var key in new string[] { "A", "S", "D", "F", "G", "H", "J", "K", "L" }) {
                var cmd = new Button(this.Game, this.gridLine3, Fonts.Large) {
                    Text = key,
                    Margin = new Thickness(5),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = letterKeyWidth,
                    Background = new Color(1f, 1f, 1f, 0.1f),
                    FontScale = buttonScale,
                };
                Grid.SetColumn(this.gridLine3, cmd, i);
                Grid.SetRow(this.gridLine3, cmd, 0);
                this.gridLine3.Children.Add(cmd);
                i++;
            }

            #endregion

            #region Line 4

            i = 0;
            // Seven letters fill all seven columns of gridLine4.
            foreach (var key in new string[] { "Z", "X", "C", "V", "B", "N", "M" }) {
                var cmd = new Button(this.Game, this.gridLine4, Fonts.Large) {
                    Text = key,
                    Margin = new Thickness(5),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = letterKeyWidth,
                    Background = new Color(1f, 1f, 1f, 0.1f),
                    FontScale = buttonScale,
                };
                Grid.SetColumn(this.gridLine4, cmd, i);
                Grid.SetRow(this.gridLine4, cmd, 0);
                this.gridLine4.Children.Add(cmd);
                i++;
            }

            #endregion

            #region Line 5

            i = 0;
            // A one-element array keeps the bottom key in the same loop pattern. Its label is five
            // underscores, it takes bottomKeyWidth, and it ends up in column 0.
            foreach (var key in new string[] { "_____" }) {
                var cmd = new Button(this.Game, this.gridLine5, Fonts.Large) {
                    Text = key,
                    Margin = new Thickness(5),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = bottomKeyWidth,
                    Background = new Color(1f, 1f, 1f, 0.1f),
                    FontScale = buttonScale,
                };
                Grid.SetColumn(this.gridLine5, cmd, i);
                Grid.SetRow(this.gridLine5, cmd, 0);
                this.gridLine5.Children.Add(cmd);
                i++;
            }

            // Called only after the whole tree of grids and buttons has been added, the same order
            // ExpressionContainer.Initialize uses.
            base.Initialize();

            #endregion
        }

        /// <summary>
        /// Only forwards to the base screen each frame.
        /// </summary>
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
        }
    }
}
