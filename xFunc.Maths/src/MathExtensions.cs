/*
 * Lays out and paints a tree of math expression nodes with an XNA SpriteBatch, and computes each
 * node's pixel size. Measure and Draw both dispatch on the node's runtime type and recurse into
 * children. Each drawer measures its children to place them, so a Draw method and its matching
 * Measure method must agree on offsets. Every primitive drawer opens and closes its own Begin/End
 * pair, so callers must pass a batch that is not already begun. All expressions share one static
 * state: the cursor blink phase set by Update, the validity map, and the last cursor pixel
 * position, which is sent to InputExtensions.SetCursorPos only when it changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using xFunc.Maths.Expressions;
using xFunc.Maths.Renderer;

namespace xFunc.Maths {

    /// <summary>
    /// Extensions for math expression.
    /// </summary>
    public static class MathExtensions {

        /// <summary>
        /// One rasterizer state passed to every Begin call here. The scissor test clips drawing to
        /// the device's scissor rectangle, and CullMode.None keeps sprites visible even when the
        /// transform mirrors them.
        /// </summary>
        private static RasterizerState ScissorEnabled = new RasterizerState() { ScissorTestEnable = true, CullMode = CullMode.None };
        /// <summary>
        /// The last cursor pixel position reported to InputExtensions.SetCursorPos. Draw compares
        /// against it so the call happens only on change. Because it starts at (0,0), a cursor
        /// first drawn at exactly (0,0) is not reported.
        /// </summary>
        private static int lastCursorPosX = 0;
        private static int lastCursorPosY = 0;

        private static readonly Color FOCUS_COLOR             = Color.Yellow;
        private static readonly Color CURSOR_COLOR            = Color.White;
        private static readonly Color VARIABLE_COLOR          = Color.OrangeRed;
        private static readonly Color CONSTANT_COLOR          = Color.CornflowerBlue;
        /// <summary>
        /// Color * float scales all four channels, alpha included, so this gives a translucent dark
        /// red under the premultiplied AlphaBlend used here.
        /// </summary>
        private static readonly Color INVALID_COLOR           = Color.DarkRed * 0.8f;
        /// <summary>
        /// Scaled to 0.05, this is a faint white outline for a focused top-level, root, power or
        /// log node.
        /// </summary>
        private static readonly Color FOCUSED_BORDER_COLOR    = Color.White * 0.05f;

        /// <summary>
        /// Validity keyed by expression instance. Only nodes passed to SetValidState get an entry.
        /// No method here removes entries, so every marked node stays referenced by this map.
        /// </summary>
        private static Dictionary<IMathExpression, bool> validExpressions = new Dictionary<IMathExpression, bool>();

        #region Update

        /// <summary>
        /// The blink clock and phase are static, so every expression's cursor blinks in step.
        /// </summary>
        private static TimeSpan lastTime;
        private static bool visible = false;
        /// <summary>
        /// Flips the shared blink phase at most once per 300 ms of total game time. The exp
        /// argument is ignored. Several calls in the same frame toggle only once: after the first
        /// call resets lastTime, the others see a difference of zero. Example: lastTime is 0 and
        /// total time is 310 ms, so visible flips and lastTime becomes 310; the next flip needs 610
        /// ms or more.
        /// </summary>
        public static void Update(this IMathExpression exp, GameTime gameTime) {
            if (gameTime.TotalGameTime - lastTime >= TimeSpan.FromMilliseconds(300)) {
                lastTime = gameTime.TotalGameTime;
                visible = !visible;
            }
        }

        /// <summary>
        /// Checks, if the cursor is visible.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public static bool IsCursorVisible(this IMathExpression exp) {
            // Returns the shared phase whatever exp is, so all cursors show or hide together.
            return visible;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Checks, if the expression is in valid state.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public static bool IsValid(this IMathExpression exp) {
            // A node with no entry counts as valid. An entry decides otherwise: never marked gives
            // true, marked false gives false.
            return !validExpressions.ContainsKey(exp) || validExpressions[exp];
        }

        /// <summary>
        /// Sets the specified valid state.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="valid"></param>
        public static void SetValidState(this IMathExpression exp, bool valid) {
            // The indexer adds a new entry or overwrites an existing one, so repeated calls keep
            // only the latest state.
            validExpressions[exp] = valid;
        }

        /// <summary>
        /// Draws the expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        public static void Draw(this IMathExpression exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // A null node draws nothing. This matches Measure, which returns a zero size for null.
            if (exp != null) {
                // The red border is drawn before the node's content, so the content paints over
                // it.
                if (!exp.IsValid()) {
                    exp.DrawBorder(batch, position, INVALID_COLOR, transform);
                }
                // Only the focused node draws the cursor and reports its position. The cursor is
                // positioned and reported even while it is in the hidden blink phase.
                if (exp.IsFocused()) {
                    // The outline is drawn only for a focused node with no parent or one whose
                    // parent is a Root, Pow or Log.
                    if (exp.Parent == null || exp.Parent is Root || exp.Parent is Pow || exp.Parent is Log) {
                        exp.DrawBorder(batch, position, FOCUSED_BORDER_COLOR, transform);
                    }
                    bool child = exp.IsChildOfExponent();
                    // The cursor bar is 2 * cHeight tall: 32 px normally, 20 px inside an
                    // exponent. It is centered on the node's vertical middle.
                    int cHeight = !child ? 16 : 10;
                    Vector2 s = exp.Measure();
                    batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
                    float offsetX = 0;
                    // For a Number or TextExpression the cursor sits after the first index
                    // characters, measured with the same fonts used to draw them. Example: Number
                    // "123" at index 2 gives offsetX equal to the width of "12". An index of 0
                    // keeps the cursor at the left edge.
                    if (exp is Number) {
                        int index = exp.GetCursorIndex();
                        if (index > 0) {
                            offsetX = ((Number)exp).MeasureNumber(index).X;
                        }
                    }
                    else if (exp is TextExpression) {
                        int index = exp.GetCursorIndex();
                        if (index > 0) {
                            offsetX = ((TextExpression)exp).MeasureText(index).X;
                        }
                    }
                    else if (exp.IsLastIndex()) {
                        offsetX = s.X;
                    }
                    int x = (int)(position.X + offsetX);
                    // y is the top of the bar. Example: position.Y 100, s.Y 40 and cHeight 16 give
                    // y = 104.
                    int y = (int)(position.Y + s.Y / 2) - cHeight;
                    if (exp.IsCursorVisible()) {
                        batch.Draw(Textures.Background, new Rectangle(x, (int)(position.Y + s.Y / 2) - cHeight, 2, cHeight * 2), CURSOR_COLOR);
                    }
                    // Skipping unchanged positions avoids calling SetCursorPos on every frame.
                    if (x != lastCursorPosX || y != lastCursorPosY) {
                        lastCursorPosX = x;
                        lastCursorPosY = y;
                        InputExtensions.SetCursorPos(x, y);
                    }
                    // The batch must end here, because the type-specific drawers below begin their
                    // own batches.
                    batch.End();
                }
                // The first matching type wins. A node matching none of these types gets only its
                // border and cursor.
                if (exp is TextExpression) {
                    ((TextExpression)exp).DrawText(batch, position, transform);
                } else if (exp is Number) {
                    ((Number)exp).DrawNumber(batch, position, transform);
                } else if (exp is Variable) {
                    ((Variable)exp).DrawVariable(batch, position, transform);
                } else if (exp is UnaryMathExpression) {
                    ((UnaryMathExpression)exp).DrawUnary(batch, position, transform);
                } else if (exp is BinaryMathExpression) {
                    ((BinaryMathExpression)exp).DrawBinary(batch, position, transform);
                }
            }
        }

        /// <summary>
        /// Draws the text expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        private static void DrawText(this TextExpression exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // An empty text slot gets a faint fill so it stays visible. MeasureText gives it the
            // size of "P", so the fill has an area.
            if (exp.IsEmpty()) {
                exp.DrawBackground(batch, position, Color.White * 0.15f, transform);
            }
            
            // x is the running horizontal pen offset. j is the character index in Text, and for a
            // '$' placeholder it is the index GetExpression receives.
            float x = 0;
            int j = 0;
            Vector2 s = exp.Measure();

            bool child = exp.IsChildOfExponent();
            // Text inside an exponent is drawn at 80 % size, matching MeasureText.
            float scale = child ? 0.8f : 1;

            // Ordinary characters are slightly dimmer when the node is unfocused (0.8 against
            // 0.9). Operators always use full alpha.
            float alpha = 0.9f;
            if (!exp.IsFocused()) {
                alpha = 0.8f;
            }

            foreach (var c in exp.Text) {
                if (c == '$') {
                    var e = exp.GetExpression(j);
                    var d = e.Measure();
                    // The embedded expression is vertically centered on the text's overall height
                    // s.Y.
                    e.Draw(batch, new Vector2(position.X + x, position.Y + s.Y / 2 - d.Y / 2), transform);
                    x += d.X;
                }
                else if (c == '(') {
                    // Brackets stretch to the full text height. The pen advances by the unscaled
                    // glyph width.
                    DrawOpenBracket(batch, position + new Vector2(x, 0), s.Y, Color.White, transform);
                    x += Fonts.Math.MeasureString("(").X;
                }
                else if (c == ')') {
                    DrawCloseBracket(batch, position + new Vector2(x, 0), s.Y, Color.White, transform);
                    x += Fonts.Math.MeasureString(")").X;
                }
                else {
                    Vector2 d = MeasureCharacter(c) * scale;
                    // Each character is vertically centered on the text height, using its scaled
                    // size.
                    DrawCharacter(c, batch, new Vector2(position.X + x, position.Y + s.Y / 2 - d.Y / 2), InputHelper.IsOperator(c) ? 1 : alpha, scale, transform);
                    x += d.X;
                }
                // j advances on every character, not only on '$', so it stays a true index into
                // Text.
                j++;
            }
        }

        /// <summary>
        /// Draws a binary math expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawBinary(this BinaryMathExpression exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Dispatches by concrete type. A binary node of any other type draws nothing here,
            // although MeasureBinary throws for such types.
            if (exp is Add) {
                ((Add)exp).DrawAdd(batch, position, transform);
            }
            else if (exp is Sub) {
                ((Sub)exp).DrawSub(batch, position, transform);
            }
            else if (exp is Mul) {
                ((Mul)exp).DrawMul(batch, position, transform);
            }
            else if (exp is Div) {
                ((Div)exp).DrawDiv(batch, position, transform);
            }
            else if (exp is Pow) {
                ((Pow)exp).DrawPow(batch, position, transform);
            }
            else if (exp is Root) {
                ((Root)exp).DrawRoot(batch, position, transform);
            }
            else if (exp is Log) {
                ((Log)exp).DrawLog(batch, position, transform);
            }
        }

        /// <summary>
        /// Draws the addition.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawAdd(this Add exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Left operand, plus sign and right operand sit in a row, each centered vertically
            // within the taller operand. Example: sL.Y 20 and sR.Y 40 give height 40, so the left
            // operand is drawn 10 px down and the right one at the top. The total advance sL.X +
            // pS.X + sR.X equals MeasureBinary's width.
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();
            Vector2 pS = Fonts.Math.MeasureString("+");
            float height = Math.Max(sL.Y, sR.Y);
            exp.Left.Draw(batch, new Vector2(position.X, position.Y + height / 2 - sL.Y / 2), transform);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            // Math.Ceiling rounds the symbol's y up to a whole pixel.
            batch.DrawString(Fonts.Math, "+", new Vector2(position.X + sL.X, (int)Math.Ceiling(position.Y + height / 2 - pS.Y / 2)), Color.White);
            batch.End();
            exp.Right.Draw(batch, new Vector2(position.X + sL.X + pS.X, position.Y + height / 2 - sR.Y / 2), transform);
        }
        
        /// <summary>
        /// Draws the subtraction.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawSub(this Sub exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Same row layout as DrawAdd, with a minus sign between the operands.
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();
            Vector2 pS = Fonts.Math.MeasureString("-");
            float height = Math.Max(sL.Y, sR.Y);
            exp.Left.Draw(batch, new Vector2(position.X, position.Y + height / 2 - sL.Y / 2), transform);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.Math, "-", new Vector2(position.X + sL.X, (int)Math.Ceiling(position.Y + height / 2 - pS.Y / 2)), Color.White);
            batch.End();
            exp.Right.Draw(batch, new Vector2(position.X + sL.X + pS.X, position.Y + height / 2 - sR.Y / 2), transform);
        }

        /// <summary>
        /// Draws the multiplication.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawMul(this Mul exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();
            // The symbol is drawn at 0.8 scale, but the pen advances by 0.75 of the full "x" width
            // before the right operand.
            Vector2 pS = Fonts.Math.MeasureString("x") * .75f;
            float height = Math.Max(sL.Y, sR.Y);
            exp.Left.Draw(batch, new Vector2(position.X, position.Y + height / 2 - sL.Y / 2), transform);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.Math, "x", new Vector2(position.X + sL.X, (int)Math.Ceiling(position.Y + height / 2 - pS.Y / 2)), Color.White, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.0f);
            batch.End();
            exp.Right.Draw(batch, new Vector2(position.X + sL.X + pS.X, position.Y + height / 2 - sR.Y / 2), transform);
        }

        /// <summary>
        /// Draws the division.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawDiv(this Div exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Numerator and denominator are each centered within the wider of the two, plus a 3 px
            // inset. Example: sL.X 30 and sR.X 50 give width 50, so the numerator starts at x +
            // 13, the denominator at x + 3, and the bar is 56 px wide.
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();
            float width = Math.Max(sL.X, sR.X);
            exp.Left.Draw(batch, new Vector2(position.X + width / 2 - sL.X / 2 + 3, position.Y), transform);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            // The 2 px bar sits directly under the numerator. Its width + 6 matches the +6 in
            // MeasureDiv.
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)(position.Y + sL.Y), (int)Math.Ceiling(width + 6), 2), Color.White);
            batch.End();
            // The denominator starts 3 px below the bar's top, leaving 1 px under the 2 px bar.
            // This gives the sL.Y + sR.Y + 3 height from MeasureDiv.
            exp.Right.Draw(batch, new Vector2(position.X + width / 2 - sR.X / 2 + 3, position.Y + sL.Y + 3), transform);
        }

        /// <summary>
        /// Draws the power.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawPow(this Pow exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();
            // The base is pushed down so it overlaps the bottom 18 px of the exponent's height.
            // Example: exponent height 20 and base height 32 put the base at y + 2, and
            // MeasurePow's total height is 20 + 32 - 18 = 34.
            exp.Left.Draw(batch, new Vector2(position.X, position.Y + sR.Y - 18), transform);
            exp.Right.Draw(batch, new Vector2(position.X + sL.X, position.Y), transform);
        }

        /// <summary>
        /// Draws the root.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawRoot(this Root exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Left is drawn small at the left; Right sits under the radical sign. Only one of top
            // and bottom becomes non-zero. top shifts the radical and Right down, and bottom
            // shifts Left down, so their baselines line up.
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();

            // The radical strokes turn the focus color while a child is focused; otherwise they
            // are dim white.
            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White * 0.7f;

            float top = 0;
            float bottom = 0;

            // Example: sL.Y 20 and sR.Y 30 give 40 > 30, so top = 10 and Right is drawn at y + 14.
            // With sL.Y 10 and sR.Y 40, 30 > 40 is false, so bottom = 10 and Left is drawn 10 px
            // down.
            if (sL.Y + 20 > sR.Y) {
                top = sL.Y - sR.Y + 20;
            }
            else {
                bottom = sR.Y - 20 - sL.Y;
            }

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            // In order: a stroke under Left, the vertical stroke at Right's left edge, the
            // overline 10 px wider than Right, and the RootPart texture piece joining them. All
            // are placed with the same top shift.
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 1), (int)(position.Y + sR.Y - 19 + top), (int)sL.X + 1, 2), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 8 + sL.X), (int)(position.Y + top), 2, (int)sR.Y), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 8 + sL.X), (int)(position.Y + top), (int)sR.X + 10, 2), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.RootPart, new Rectangle((int)(position.X + 1 + sL.X), (int)(position.Y + sR.Y - 20 + top), 15, 25), new Rectangle(0, 0, 50, 55), color);
            batch.End();
            exp.Left.Draw(batch, new Vector2(position.X + 2, position.Y + bottom), transform);
            // Right starts 13 px past Left's width and 4 px below the overline.
            exp.Right.Draw(batch, new Vector2(position.X + 13 + sL.X, position.Y + 4 + top), transform);
        }

        /// <summary>
        /// Draws the sqrt.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawSqrt(this Sqrt exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Draws the same pieces as DrawRoot without an index. The argument starts at x + 18
            // and 4 px down, inside the 25 px and 4 px that MeasureSqrt adds.
            Vector2 sL = exp.Argument.Measure();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White * 0.7f;

            // This stroke is rotated -40 degrees around its top-left corner, since the origin is
            // Vector2.Zero.
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)(position.Y + sL.Y - 16), 6, 2), null, color, MathHelper.ToRadians(-40), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 13), (int)position.Y, 2, (int)sL.Y), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 13), (int)position.Y, (int)sL.X + 10, 2), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.RootPart, new Rectangle((int)(position.X + 5), (int)(position.Y + sL.Y - 21), 15, 25), new Rectangle(0, 0, 50, 55), color);
            batch.End();
            exp.Argument.Draw(batch, new Vector2(position.X + 18, position.Y + 4), transform);
        }

        /// <summary>
        /// Draws log.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        static void DrawLog(this Log exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // "log" is vertically centered on the whole Log node's measured height, not on the
            // argument's height.
            Vector2 sLog = Fonts.Math.MeasureString("log");
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.Math, "log", new Vector2(position.X + 0, position.Y + exp.Measure().Y / 2 - sLog.Y / 2), color);
            batch.End();
            // The base is drawn as a subscript, starting halfway down the argument plus 8.
            // MeasureLog reserves exactly this drop.
            exp.Left.Draw(batch, new Vector2(position.X + sLog.X + 3, position.Y + sR.Y / 2 + 8), transform);
            // The argument starts after "log", the base and 5 px of spacing, at the top. Its right
            // edge equals MeasureLog's width.
            exp.Right.Draw(batch, new Vector2(position.X + sLog.X + sL.X + 5, position.Y + 0), transform);
        }

        /// <summary>
        /// Draws an open bracket.
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="height"></param>
        /// <param name="color"></param>
        static void DrawOpenBracket(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform) {
            // An open bracket is built from three pieces: a 3 px vertical stroke plus top and
            // bottom caps cut from the Bracket texture. The stroke starts 10 px down and is height
            // - 21 tall, so it joins the caps. At a height of 21 or less the stroke rectangle has
            // no positive height.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X) + 4 + 1, (int)position.Y + 10, 3, (int)height - 21), new Rectangle(0, 55, 10, 10), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X + 4), (int)position.Y - 1, 12, 12), new Rectangle(0, 0, 20, 20), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X + 4), (int)(position.Y + height - 12), 12, 12), new Rectangle(0, 78, 20, 20), color);
            batch.End();
        }

        /// <summary>
        /// Draws a closed bracket.
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="height"></param>
        /// <param name="color"></param>
        static void DrawCloseBracket(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform) {
            // The mirror of DrawOpenBracket, with the stroke at x + 9 and caps from another region
            // of the Bracket texture. It samples with LinearClamp, while every other drawer here
            // uses AnisotropicClamp.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X) + 9, (int)position.Y + 11, 3, (int)height - 22), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X), (int)position.Y - 1, 12, 12), new Rectangle(46, 0, 20, 20), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X), (int)(position.Y + height - 12), 12, 12), new Rectangle(46, 78, 20, 20), color);
            batch.End();
        }

        /// <summary>
        /// Draws unary expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawUnary(this UnaryMathExpression exp, SpriteBatch batch, Vector2 position, Matrix transform) {

            // Sqrt and UnaryMinus have their own layouts. Every other unary node is drawn as its
            // function name followed by its bracketed argument.
            if (exp is Sqrt) {
                ((Sqrt)exp).DrawSqrt(batch, position, transform);
                return;
            }
            else if (exp is UnaryMinus) {
                ((UnaryMinus)exp).DrawUnaryMinus(batch, position, transform);
                return;
            }

            bool child = exp.IsChildOfExponent();
            float scale = child ? 0.8f : 1;

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            string function = exp.GetFunctionName();

            Vector2 pSize = Fonts.Math.MeasureString("(");
            // The name is scaled in exponents, but the bracket width pSize is not, matching
            // MeasureUnary's unscaled "()" term.
            Vector2 bSize = Fonts.Math.MeasureString(function) * scale;
            Vector2 size = exp.Argument.Measure();

            // The open bracket overlaps the name by 2 px. The argument follows the bracket, and
            // the close bracket overlaps the argument's end by a further 2 px. Together these
            // overlaps give the -3 in MeasureUnary's width.
            DrawOpenBracket(batch, position + new Vector2(bSize.X - 2, 0), size.Y, color, transform);
            exp.Argument.Draw(batch, new Vector2(position.X + bSize.X + pSize.X - 2, position.Y), transform);
            DrawCloseBracket(batch, new Vector2(position.X + bSize.X + size.X + pSize.X - 4, position.Y), size.Y, color, transform);

            // The name is drawn last, in its own batch, vertically centered on the argument's
            // height.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);

            batch.DrawString(Fonts.Math, function, new Vector2(position.X, position.Y + size.Y / 2 - bSize.Y / 2), color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);

            batch.End();
        }

        /// <summary>
        /// Draws unary minus.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawUnaryMinus(this UnaryMinus exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // Unlike DrawUnary, the bracket width here is scaled, matching MeasureUnaryMinus,
            // which scales "-()" as a whole.
            bool child = exp.IsChildOfExponent();
            float scale = child ? 0.8f : 1;
            string function = "-";
            
            Vector2 pSize = Fonts.Math.MeasureString("(") * scale;
            Vector2 bSize = Fonts.Math.MeasureString(function) * scale;

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            Vector2 size = exp.Argument.Measure();
            // The brackets are drawn before the minus sign and argument, sized to the argument's
            // height. The close bracket sits right after the argument's measured width.
            DrawOpenBracket(batch, new Vector2(position.X + bSize.X - 4, position.Y), size.Y, color, transform);
            DrawCloseBracket(batch, new Vector2(position.X + bSize.X + pSize.X + size.X, position.Y), size.Y, color, transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);

            batch.DrawString(Fonts.Math, function, new Vector2(position.X, position.Y + size.Y / 2 - bSize.Y / 2), color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);

            batch.End();
            exp.Argument.Draw(batch, new Vector2(position.X + bSize.X + pSize.X, position.Y), transform);
        }

        /// <summary>
        /// Draws variable.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        /// <param name="transform"></param>
        static void DrawVariable(this Variable exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            // A variable named π is drawn with the 'p' character in Fonts.Symbol, 2 px higher, the
            // same glyph MeasureVariable measures.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            if (exp.Name == "π") {
                batch.DrawString(Fonts.Symbol, 'p'.ToString(), new Vector2(position.X, position.Y - 2), Color.YellowGreen);
            }
            else {
                string n = exp.Name;
                if (!RenderOptions.IsSwapped()) {
                    // Replace works on the whole name, so "uv" is drawn as "xy" unless swapping is
                    // on. Measurement uses the unreplaced name.
                    n = n.Replace("u", "x").Replace("v", "y");
                }
                // The name "e" is drawn yellow-green; every other non-π name is orange-red.
                batch.DrawString(Fonts.Math, n, position, exp.Name == "e" ? Color.YellowGreen : Color.OrangeRed);
            }
            batch.End();
        }

        /// <summary>
        /// Draws the specified character.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        static void DrawCharacter(char c, SpriteBatch batch, Vector2 position, float alpha, float scale, Matrix transform) {
            // Draws one text character in its own batch, with alpha multiplied into its color.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
                       
            if (c == 'π') {
                batch.DrawString(Fonts.Symbol, 'p'.ToString(), new Vector2(position.X, position.Y - 2), CONSTANT_COLOR * alpha, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            else {

                // u and v are shown as x and y unless swapping is on. u and v therefore only reach
                // the color test below when swapping is on.
                if (!RenderOptions.IsSwapped()) {
                    if (c == 'u') {
                        c = 'x';
                    }
                    else if (c == 'v') {
                        c = 'y';
                    }
                }

                // The pen moves 1 px right and 4 px up. The (0, -4) origin used for Fonts.Math
                // below moves the glyph back down by 4 * scale, so at scale 1 the net vertical
                // shift is zero.
                position.X++;
                position.Y -= 4;

                // The color is chosen before '*' is replaced, so an asterisk stays white even
                // though it is drawn as 'x'.
                Color color = Color.White;
                if (c == 'e') {
                    color = CONSTANT_COLOR;
                }
                else if (c == 'x' || c == 'y' || c == 'u' || c == 'v') {
                    color = VARIABLE_COLOR;
                }

                bool asterisk = c == '*';
                if (asterisk) {
                    c = 'x';
                }
                if (c == 'y') {
                    // The 'y' glyph comes from Fonts.Large drawn at 0.38 of the scale; all other
                    // characters use Fonts.Math.
                    batch.DrawString(Fonts.Large, c.ToString(), position, color * alpha, 0.0f, !asterisk ? Vector2.Zero : new Vector2(-2, -5), (asterisk ? 0.85f : 1) * scale * 0.38f, SpriteEffects.None, 0f);
                }
                else {
                    // An asterisk is drawn as 'x' at 0.85 of the scale, with an origin that moves
                    // it right and down.
                    batch.DrawString(Fonts.Math, c.ToString(), position, color * alpha, 0.0f, !asterisk ? new Vector2(0, -4) : new Vector2(-2, -8), (asterisk ? 0.85f : 1) * scale, SpriteEffects.None, 0f);
                }
            }

            batch.End();
        }

        /// <summary>
        /// Draws the number.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        static void DrawNumber(this Number exp, SpriteBatch batch, Vector2 position, Matrix transform) {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            // Draws the same ToString text that MeasureNumber measures, so the sizes agree.
            batch.DrawString(Fonts.Math, exp.ToString(), position, Color.White);
            batch.End();
        }

        /// <summary>
        /// Draws the border of the math expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="batch"></param>
        /// <param name="position"></param>
        static void DrawBorder(this IMathExpression exp, SpriteBatch batch, Vector2 position, Color color, Matrix transform) {
            // Draws four 2 px strokes around the measured box. The top, bottom and left strokes
            // lie inside the box, while the right stroke starts at x + size.X and so lies just
            // outside it.
            var size = exp.Measure();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)position.Y, 2, (int)size.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)position.Y, (int)Math.Ceiling(size.X), 2), color);
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)(position.Y + size.Y) - 2, (int)Math.Ceiling(size.X), 2), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + size.X), (int)position.Y, 2, (int)size.Y), color);
            batch.End();
        }

        /// <summary>
        /// Fills the measured box. Width and height are truncated to whole pixels.
        /// </summary>
        static void DrawBackground(this IMathExpression exp, SpriteBatch batch, Vector2 position, Color color, Matrix transform) {
            var size = exp.Measure();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y), color);
            batch.End();
        }


        /// <summary>
        /// Measures the text expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        static Vector2 MeasureText(this TextExpression exp) {
            // Sums the widths of all characters and takes the tallest height. '$' placeholders use
            // their embedded expression's size, and other characters use their scaled glyph size.
            // Inside an exponent a bracket keeps the full "(" width but gets a scaled height.
            bool child = exp.IsChildOfExponent();
            float scale = child ? 0.8f : 1;
            Vector2 size = Vector2.Zero;
            if (!String.IsNullOrEmpty(exp.Text)) {
                int j = 0;
                foreach (var c in exp.Text) {
                    Vector2 es = Vector2.Zero;
                    if (c == '$') {
                        es = exp.GetExpression(j).Measure();
                    }
                    else if (child && (c == '(' || c == ')')) {
                        var s = Fonts.Math.MeasureString("(");
                        es = new Vector2(s.X, s.Y * scale);
                    }
                    else {
                        es = MeasureCharacter(c) * scale;
                    }
                    size.X += es.X;
                    size.Y = Math.Max(size.Y, es.Y);
                    j++;
                }
            }
            else {
                // Null or empty text measures as a scaled "P", giving an empty slot a clickable,
                // visible size.
                size = Fonts.Math.MeasureString("P") * scale;
            }
            return size;
        }

        /// <summary>
        /// Measures the specified character.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        static Vector2 MeasureCharacter(char c) {
            // Returns the unscaled size; callers apply the exponent scale. Digits and other
            // characters both use Fonts.Math, and π uses the Symbol font's 'p'.
            Vector2 size = Vector2.Zero;
            if (Char.IsDigit(c)) {
                size = Fonts.Math.MeasureString(c.ToString());
            }
            else if (c == 'π') {
                size = Fonts.Symbol.MeasureString('p'.ToString());
            }
            else {
                size = Fonts.Math.MeasureString(c.ToString());
            }
            return size;
        }

        /// <summary>
        /// Measures variable.
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        static Vector2 MeasureVariable(this Variable variable) {
            // Measures the raw name, which for a π name is the Symbol font's 'p'.
            Vector2 size = Vector2.Zero;
            if (variable.Name == "π") {
                size = Fonts.Symbol.MeasureString('p'.ToString());
            }
            else {
                size = Fonts.Math.MeasureString(variable.Name);
            }
            return size;
        }

        /// <summary>
        /// Measures the number.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        static Vector2 MeasureNumber(this Number number) {
            // Measures the same ToString text that DrawNumber draws.
            return Fonts.Math.MeasureString(number.ToString());
        }

        /// <summary>
        /// Measures the number.
        /// </summary>
        /// <param name="number"></param>
        static Vector2 MeasureNumber(this Number number, int index) {
            // index must be between 0 and the text length, or Substring throws
            // ArgumentOutOfRangeException. Draw calls this only with index > 0.
            return Fonts.Math.MeasureString(number.ToString().Substring(0, index));
        }

        /// <summary>
        /// Measures the expression text at the current index.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        static Vector2 MeasureText(this TextExpression exp, int index) {
            // Uses the same per-character rules as MeasureText, but sums only the first index
            // characters. The height is always the full text height. An index at or past the text
            // length gives the full width.
            bool child = exp.IsChildOfExponent();
            float scale = child ? 0.8f : 1;

            Vector2 size = new Vector2(0, exp.Measure().Y);
            
            int j = 0;
            foreach (var c in exp.Text) {
                if (j >= index) {
                    break;
                }
                Vector2 es = Vector2.Zero;
                if (c == '$') {
                    es = exp.GetExpression(j).Measure();
                }
                else if (child && (c == '(' || c == ')')) {
                    var s = Fonts.Math.MeasureString("(");
                    es = new Vector2(s.X, s.Y * scale);
                }
                else {
                    es = MeasureCharacter(c) * scale;
                }
                size.X += es.X;
                j++;
            }
            
            return size;
        }

        /// <summary>
        /// Measures the unary math expression.
        /// </summary>
        /// <param name="unary"></param>
        /// <returns></returns>
        static Vector2 MeasureUnary(this UnaryMathExpression unary) {
            
            // Sqrt and UnaryMinus have their own size rules; other unary nodes follow the layout
            // of DrawUnary.
            if (unary is Sqrt) {
                return ((Sqrt)unary).MeasureSqrt();
            }
            else if (unary is UnaryMinus) {
                return ((UnaryMinus)unary).MeasureUnaryMinus();
            }

            bool child = unary.IsChildOfExponent();
            float scale = child ? 0.8f : 1;

            Vector2 fSize = Fonts.Math.MeasureString(unary.GetFunctionName()) * scale;
            fSize.X += Fonts.Math.MeasureString("()").X;
            Vector2 size = unary.Argument.Measure();
            // Example: an unscaled name 30 px wide, a "()" width of 16 px and a 20 px-wide
            // argument give a width of 30 + 16 + 20 - 3 = 63. The height is the taller of the name
            // and the argument.
            return new Vector2(fSize.X + size.X - 3, Math.Max(fSize.Y, size.Y));
        }

        /// <summary>
        /// Measures the unary minus.
        /// </summary>
        /// <param name="unary"></param>
        /// <returns></returns>
        static Vector2 MeasureUnaryMinus(this UnaryMinus unary) {
            bool child = unary.IsChildOfExponent();
            float scale = child ? 0.8f : 1;

            Vector2 fSize = Fonts.Math.MeasureString("-()") * scale;
            Vector2 size = unary.Argument.Measure();
            // The height comes from the argument alone; the minus and brackets add only width.
            return new Vector2(fSize.X + size.X, size.Y);
        }

        /// <summary>
        /// Measures the square root.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        static Vector2 MeasureSqrt(this Sqrt exp) {
            Vector2 size = exp.Argument.Measure();
            // The extra 25 px covers the 18 px argument offset and the overline's extension past
            // the argument. The extra 4 px is the argument's drop below the overline.
            return new Vector2(size.X + 25, size.Y + 4);
        }

        /// <summary>
        /// Measures the binary math expression.
        /// </summary>
        /// <param name="binary"></param>
        /// <returns></returns>
        static Vector2 MeasureBinary(this BinaryMathExpression binary) {
            
            // Pow, Div, Root and Log have their own layouts. Add, Sub and Mul share the row layout
            // below, and any other binary type throws NotSupportedException. Because drawers
            // measure their children, that exception can also come from Draw.
            if (binary is Pow) {
                return ((Pow)binary).MeasurePow();
            }
            else if (binary is Div) {
                return ((Div)binary).MeasureDiv();
            }
            else if (binary is Root) {
                return ((Root)binary).MeasureRoot();
            }
            else if (binary is Log) {
                return ((Log)binary).MeasureLog();
            }

            string symbol = string.Empty;
            if (binary is Add) {
                symbol = "+";
            }
            else if (binary is Sub) {
                symbol = "-";
            }
            else if (binary is Mul) {
                symbol = "x";
            }
            else {
                throw new NotSupportedException();
            }

            Vector2 sL = binary.Left.Measure();
            Vector2 sR = binary.Right.Measure();
            Vector2 sS = Fonts.Math.MeasureString(symbol);
            // The width is the sum of both operands and the full symbol. The height is the taller
            // operand.
            return new Vector2(sL.X + sR.X + sS.X, Math.Max(sL.Y, sR.Y));
        }

        /// <summary>
        /// Measures the power.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        static Vector2 MeasurePow(this Pow exp) {
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();
            // The 18 px overlap matches DrawPow's base offset.
            return new Vector2(sL.X + sR.X, sL.Y + sR.Y - 18);
        }

        /// <summary>
        /// Measures the root.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        static Vector2 MeasureRoot(this Root exp) {
            Vector2 sL = exp.Left.Measure();
            Vector2 sR = exp.Right.Measure();

            float height = 0;

            if (sL.Y + 20 > sR.Y) {
                height = sL.Y - sR.Y + 20;
            }

            // Example: sL.Y 20 and sR.Y 30 give height 10, so the total height is 30 + 10 + 8 =
            // 48. When Left is short enough, height stays 0 and the total is sR.Y + 8.
            return new Vector2(sL.X + sR.X + 19, sR.Y + height + 8);
        }

        /// <summary>
        /// Measures log.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        static Vector2 MeasureLog(this Log exp) {
            Vector2 logSize = Fonts.Math.MeasureString("log");
            Vector2 sR = exp.Right.Measure();
            Vector2 sL = exp.Left.Measure();
            // The height is the base (Left) plus the upper half of the argument (Right), because
            // DrawLog places the base starting halfway down the argument. The extra 8 matches the
            // +8 offset used there.
            return new Vector2(logSize.X + sR.X + sL.X + 5, sL.Y + sR.Y - sR.Y / 2 + 8);
        }

        /// <summary>
        /// Measures the division.
        /// </summary>
        /// <param name="div"></param>
        /// <returns></returns>
        static Vector2 MeasureDiv(this Div div) {
            Vector2 sL = div.Left.Measure();
            Vector2 sR = div.Right.Measure();
            // The extra 6 px of width matches the bar's extra width. The extra 3 px of height is
            // the gap for the bar.
            return new Vector2(Math.Max(sL.X, sR.X) + 6, sL.Y + sR.Y + 3);
        }
        
        /// <summary>
        /// Returns the size of the expression.
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public static Vector2 Measure(this IMathExpression exp) {
            // Dispatches by runtime type, and the first match wins. A null node or an unmatched
            // type returns Vector2.Zero.
            Vector2 size = Vector2.Zero;
            if (exp is TextExpression) {
                size = ((TextExpression)exp).MeasureText();
            }
            else if (exp is Number) {
                size = ((Number)exp).MeasureNumber();
            }
            else if (exp is Variable) {
                size = ((Variable)exp).MeasureVariable();
            }
            else if (exp is UnaryMathExpression) {
                size = ((UnaryMathExpression)exp).MeasureUnary();
            }
            else if (exp is BinaryMathExpression) {
                size = ((BinaryMathExpression)exp).MeasureBinary();
            }
            return size;
        }

        /// <summary>
        /// Gets the function name of the unary expression.
        /// </summary>
        /// <param name="unary"></param>
        /// <returns></returns>
        static string GetFunctionName(this UnaryMathExpression unary) {
            // Takes the node's ToString text, shortens each arc name to its short form, and keeps
            // only the text before the first '('. Example: "arcsin(x)" becomes "asin(x)" and then
            // "asin". If the text has no '(', IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            string name = unary.ToString();
            name = name.Replace("arcsin", "asin");
            name = name.Replace("arccos", "acos");
            name = name.Replace("arccot", "acot");
            name = name.Replace("arctan", "atan");
            return name.Substring(0, name.IndexOf('('));
        }

        #endregion
    }
}
