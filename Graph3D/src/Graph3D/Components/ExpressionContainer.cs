/*
 * Shows a TextExpression in a bordered box that scrolls to keep the text cursor in view or follows
 * touch drags, with two thin bars as scroll indicators. Draw stores the expression's size in
 * measure, and Update and OnTouchMove read it, so until the first Draw neither bar shows and
 * dragging does nothing. ScrollToCursor and OnTouchMove write the two offsets, and Draw applies
 * them as a translation. The scrolling flag is shared by the touch handlers and Update, and it
 * keeps the base OnTouchUp from running after a drag.
 */
namespace Graph3D.Components {
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using WPFLight;
    using WPFLight.Components;
    using xFunc.Maths;
    using xFunc.Maths.Expressions;
    using xFunc.Maths.Renderer;
    using Microsoft.Xna.Framework.Input.Touch;
    using Rectangle = WPFLight.Components.Rectangle;

    /// <summary>
    /// Represents a math expression container.
    /// </summary>
    public class ExpressionContainer : Control {
        /// <summary>
        /// Touch point minus the offset at touch-down, so OnTouchMove continues a drag from the
        /// current offset instead of snapping back.
        /// </summary>
        private Int32 startPosX;
        private Int32 startPosY;
        private Boolean scrolling;

        private TextExpression expression;
        private Rectangle rcBackground;
        private Rectangle rcVScroll;
        private Rectangle rcHScroll;
        private Vector2 measure;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionContainer" /> class.
        /// </summary>
        public ExpressionContainer(Game game, Control parent)
            : base(game, parent) {
            this.ScissorTest = true;
            // The event is static, so every cursor index change re-runs ScrollToCursor on this
            // instance, which replaces any offset set by dragging.
            InputExtensions.CursorIndexChanged += (sender, e) => {
                this.ScrollToCursor();
            };
        }

        /// <summary>
        /// Gets or sets a math expression.
        /// </summary>
        public TextExpression Expression {
            get { return this.expression; }
            set {
                if (this.expression != value) {
                    this.expression = value;
                    this.ScrollToCursor();
                }
            }
        }

        /// <summary>
        /// Gets or sets vertical scroll offset.
        /// </summary>
        public Int32 VerticalOffset { get; set; }

        /// <summary>
        /// Gets or sets horizontal scroll offset.
        /// </summary>
        public Int32 HorizontalOffset { get; set; }

        /// <summary>
        /// Resets scroll offset.
        /// </summary>
        public void ResetScrollOffset() {
            this.VerticalOffset = 0;
            this.HorizontalOffset = 0;
        }

        /// <summary>
        /// Scroll to cursor position.
        /// </summary>
        public void ScrollToCursor() {
            if (this.Expression != null && this.IsInitialized) {
                // The +2 and -6 match the inset Draw uses for the text origin, which makes fdx and
                // fdy the cursor's position relative to where the expression starts.
                Single absPosX = this.GetAbsoluteLeft() + 2;
                Single absPosY = this.GetAbsoluteTop() + 2;

                Single measureX = this.ActualWidth - 6;
                Single measureY = this.ActualHeight - 6;

                Int32 posX = InputExtensions.GetCursorPosX();
                Int32 posY = InputExtensions.GetCursorPosY();

                Single fdx = posX - absPosX;
                Single fdy = posY - absPosY;

                // When the cursor comes within 50 of the usable width, the offset puts it exactly
                // 50 before that edge. With ActualWidth 306, measureX is 300, and a cursor at fdx
                // 280 gives (300 - 280) - 50 = -30, shifting the content 30 left so the cursor
                // shows at 250. Otherwise the offset returns to 0, so the result is never
                // positive.
                if (fdx > measureX - 50)
                    this.HorizontalOffset = (Int32)(measureX - fdx) - 50;
                else
                    this.HorizontalOffset = 0;

                if (fdy > measureY - 50)
                    this.VerticalOffset = (Int32)(measureY - fdy) - 50;
                else
                    this.VerticalOffset = 0;

                this.Invalidate();
            }
        }

        public override void Initialize() {
            this.rcBackground = new Rectangle(this.Game, this) {
                Background = Color.Gray * 0.4f,
                BorderColor = Color.White * 0.45f,
                BorderThickness = new Thickness(1),
            };
            this.Children.Add(rcBackground);

            this.rcVScroll = new Rectangle(this.Game, this) {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Left = this.ActualWidth - 4,
                Width = 2,
                Background = Color.White,
            };
            this.Children.Add(this.rcVScroll);

            this.rcHScroll = new Rectangle(this.Game, this) {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Center,
                Top = this.ActualHeight - 4,
                Height = 2,
                Background = Color.White,
            };
            this.Children.Add(this.rcHScroll);

            base.Initialize();
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            // Thumb sizes come from measure, which Draw sets, so each frame uses the size measured
            // in the previous frame.
            this.RefreshVScroll();
            this.RefreshHScroll();

            // Thumb position scales the offset by the visible fraction. With ActualHeight 100,
            // measure.Y 400 and VerticalOffset -150, Top is 150 * 100 / 400 = 37 after truncation.
            // At the farthest drag offset, -300, Top is 75, and the 25-high thumb then ends
            // exactly at the bottom.
            if (this.ActualHeight < this.measure.Y)
                this.rcVScroll.Top = (Int32)(-(this.VerticalOffset * this.ActualHeight / this.measure.Y));
            if (this.ActualWidth < this.measure.X)
                this.rcHScroll.Left = (Int32)(-(this.HorizontalOffset * this.ActualWidth / this.measure.X));

            if (this.Expression != null)
                this.Expression.Update(gameTime);

            this.Invalidate();

            if (!Graph3DGame.Current.IsTouchDown)
                this.scrolling = false;
        }

        private void RefreshVScroll() {
            if (this.measure.Y > this.ActualHeight) {
                // Thumb height is ActualHeight times the visible fraction: a box 100 high showing
                // 400 of content gives 100² / 400 = 25.
                this.rcVScroll.Height = (Int32)(Math.Pow(this.ActualHeight, 2) / this.measure.Y);
                this.rcVScroll.Visible = true;
            } else
                this.rcVScroll.Visible = false;
        }

        private void RefreshHScroll() {
            if (this.measure.X > this.ActualWidth) {
                this.rcHScroll.Width = (Int32)(Math.Pow(this.ActualWidth, 2) / this.measure.X);
                this.rcHScroll.Visible = true;
            } else
                this.rcHScroll.Visible = false;
        }

        public override void OnTouchDown(TouchLocation state) {
            // During a drag the anchor is kept, so another touch-down does not make the content
            // jump.
            if (!this.scrolling) {
                this.startPosX = (Int32)(state.Position.X - this.HorizontalOffset);
                this.startPosY = (Int32)(state.Position.Y - this.VerticalOffset);
            }
            base.OnTouchDown(state);
        }

        public override void OnTouchUp(TouchLocation state) {
            if (!this.scrolling)
                base.OnTouchUp(state);

            this.scrolling = false;
        }

        public override void OnTouchMove(TouchLocation state) {
            if (this.ActualHeight < this.measure.Y) {
                this.scrolling = true;
                // The offset is the drag distance, clamped between -(measure.Y - ActualHeight) and
                // 0. With measure.Y 400, ActualHeight 100, startPosY 400 and a touch at 50, the
                // raw -350 becomes -300, where the content's bottom meets the box's bottom.
                // Dragging past the start the other way leaves 0.
                Single fdy = Math.Min(0, state.Position.Y - this.startPosY);
                if (-fdy > this.measure.Y - this.ActualHeight)
                    fdy = -(this.measure.Y - this.ActualHeight);
                this.VerticalOffset = (Int32)fdy;
            }

            if (this.ActualWidth < this.measure.X) {
                this.scrolling = true;
                Single fdx = Math.Min(0, state.Position.X - this.startPosX);
                if (-fdx > this.measure.X - this.ActualWidth)
                    fdx = -(this.measure.X - this.ActualWidth);
                this.HorizontalOffset = (Int32)fdx;
            }

            base.OnTouchMove(state);
        }

        public override void Invalidate() {
            base.Invalidate();

            this.rcHScroll.Top = this.ActualHeight - 4;
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch, Single alpha, Matrix transform) {
            if (this.IsVisible() && alpha > 0) {
                base.Draw(gameTime, batch, alpha, transform);

                if (this.Expression != null) {
                    var posX = this.GetAbsoluteLeft();
                    var posY = this.GetAbsoluteTop();

                    var measureY = this.ActualHeight - 6;

                    this.measure = this.Expression.Measure();

                    Single fdx = posX + 2;
                    Single fdy = posY + 2;

                    // Content shorter than the inner height minus 6 is centered vertically. With
                    // ActualHeight 106, measureY is 100, and a 40-high expression starts at posY +
                    // 2 + 50 - 20 = posY + 32. Taller content starts at the top inset, and
                    // horizontally the start is always posX + 2.
                    if (this.measure.Y < measureY - 6)
                        fdy = posY + 2 + measureY / 2 - this.measure.Y / 2;

                    this.Expression.Draw(batch, new Vector2(fdx, fdy),
                        transform * Matrix.CreateTranslation(this.HorizontalOffset, this.VerticalOffset, 0));
                }
            }
        }
    }
}
