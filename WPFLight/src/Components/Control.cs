namespace WPFLight.Components
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;
    using WPFLight.Content;
    using WPFLight.Styles;

    /*
     * Base of every element. What derived controls build on:
     * - Layout, in design units (800 x 480), computed on demand, so it is valid from the constructor on:
     *   ActualWidth/ActualHeight and GetAbsoluteLeft/Top follow Width/Height (NaN = unset: fill the slot minus
     *   the margins), Left/Top (NaN = unset; once set, the position inside the parent, replacing alignment and
     *   margin on that axis), Margin and the alignments, inside the slot the constructor parent gives through
     *   GetChildSlot (parent-relative). Panels override GetChildSlot. Results are cached until a layout input
     *   changes: setters of new layout inputs use SetLayout(ref field, value) or call InvalidateLayout(), lists
     *   use NewLayoutList. Invalidate is a hook passed down to initialised children.
     * - Drawing: Draw returns for hidden controls and zero alpha; otherwise it sets the clip when ScissorTest,
     *   begins the batch (BeginBatch), draws background and border, calls OnDraw(gameTime, batch, alpha) inside
     *   Begin/End, ends, and draws the child Controls by DrawOrder. Helpers: Font, FillRect, DrawString,
     *   MeasureString, GetAbsoluteLeft/Top with ActualWidth/ActualHeight for the bounds.
     * - Touch (positions in design units): OnTouchDown/Move/Up route to the visible, enabled, non-transparent
     *   children hit, and Move/Up also to the children that got the Down. Override and call base. IsPressed
     *   holds from the Down to the Up or ResetTouchStates (virtual, recursive: clear drag state there).
     * - Styles: setters of style keys call Local() so style setters fill only what was not set locally;
     *   ApplyStyle() re-evaluates setters and triggers (call it when a trigger property changes).
     *   Defaults set in constructors go through Default(...) so they stay overridable by styles.
     */
    public class Control : DrawableGameComponent, IDrawable2D
    {
        private static RasterizerState clipState;
        private static Microsoft.Xna.Framework.Rectangle? clip;
        private static int layoutVersion;

        private readonly HashSet<string> locals = new HashSet<string>();
        private readonly List<Control> touched = new List<Control>();
        private Dictionary<string, object> triggerValues;
        private bool styling;
        private Style style;

        private float width = float.NaN, height = float.NaN, left = float.NaN, top = float.NaN;
        private Thickness margin, borderThickness;
        private Color background = Color.Transparent, foreground = Color.White, borderColor = Color.Transparent;
        private float alpha = 1, fontScale = 1;
        private HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch;
        private VerticalAlignment verticalAlignment = VerticalAlignment.Stretch;
        private int arrangedVersion = -1;
        private (float X, float Y, float W, float H) arranged;
        private float absoluteLeft, absoluteTop;

        public Control(Game game, Control parent)
            : base(game)
        {
            Parent = parent;
            Children = NewLayoutList<IGameComponent>();
        }

        protected Control(Game game, Control parent, SpriteFont font)
            : this(game, parent)
        {
            Font = font;
        }

        public Control Parent { get; }

        /// <summary>
        /// Child controls and animations; they are initialised, updated and (controls) drawn with this control.
        /// </summary>
        public ObservableCollection<IGameComponent> Children { get; }

        public bool IsInitialized { get; private set; }

        public object Tag { get; set; }

        public bool ScissorTest { get; set; }

        protected SpriteFont Font { get; set; }

        /// <summary>
        /// True from a touch-down on this control until the release or ResetTouchStates.
        /// </summary>
        protected bool IsPressed { get; private set; }

        public float Width { get => width; set => SetLayout(ref width, value); }

        public float Height { get => height; set => SetLayout(ref height, value); }

        public float Left { get => left; set => SetLayout(ref left, value); }

        public float Top { get => top; set => SetLayout(ref top, value); }

        public HorizontalAlignment HorizontalAlignment { get => horizontalAlignment; set => SetLayout(ref horizontalAlignment, value); }

        public VerticalAlignment VerticalAlignment { get => verticalAlignment; set => SetLayout(ref verticalAlignment, value); }

        public Thickness Margin { get => margin; set { SetLayout(ref margin, value); Local(); } }

        public Thickness BorderThickness { get => borderThickness; set { borderThickness = value; Local(); } }

        public Color Background { get => background; set { background = value; Local(); } }

        public Color Foreground { get => foreground; set { foreground = value; Local(); } }

        public Color BorderColor { get => borderColor; set { borderColor = value; Local(); } }

        public float Alpha { get => alpha; set { alpha = value; Local(); } }

        public float FontScale { get => fontScale; set { fontScale = value; Local(); } }

        public Style Style
        {
            get => style;
            set
            {
                style = value;
                ApplyStyle();
            }
        }

        public float ActualWidth => Arrange().W;

        public float ActualHeight => Arrange().H;

        public float GetAbsoluteLeft()
        {
            Arrange();
            return absoluteLeft;
        }

        public float GetAbsoluteTop()
        {
            Arrange();
            return absoluteTop;
        }

        public bool IsVisible() => Visible && (Parent == null || Parent.IsVisible());

        public bool HitTest(Vector2 position)
        {
            var (_, _, w, h) = Arrange();
            float x = absoluteLeft, y = absoluteTop;
            return position.X >= x && position.X < x + w && position.Y >= y && position.Y < y + h;
        }

        /// <summary>
        /// The area (relative to this control) in which the given child is placed.
        /// </summary>
        protected virtual (float X, float Y, float W, float H) GetChildSlot(Control child) => (0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// Marks the layout of every control as stale; the setters of layout inputs call it on a change.
        /// </summary>
        protected static void InvalidateLayout() => layoutVersion++;

        protected void SetLayout<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                layoutVersion++;
            }
        }

        /// <summary>
        /// A collection whose changes invalidate the layout.
        /// </summary>
        protected static ObservableCollection<T> NewLayoutList<T>()
        {
            var list = new ObservableCollection<T>();
            list.CollectionChanged += (sender, e) => layoutVersion++;
            return list;
        }

        /// <summary>
        /// The bounds relative to the parent (the absolute position is kept alongside), cached until a layout
        /// input changes.
        /// </summary>
        private (float X, float Y, float W, float H) Arrange()
        {
            if (arrangedVersion == layoutVersion)
                return arranged;
            var slot = Parent == null ? (0, 0, ScreenHelper.ORIGINAL_WIDTH, ScreenHelper.ORIGINAL_HEIGHT) : Parent.GetChildSlot(this);
            var (x, w) = Place(slot.X, slot.W, float.IsNaN(width) && HorizontalAlignment != HorizontalAlignment.Stretch ? GetContentSize(false) : width,
                left, margin.Left, margin.Right, (int)HorizontalAlignment);
            var (y, h) = Place(slot.Y, slot.H, float.IsNaN(height) && VerticalAlignment != VerticalAlignment.Stretch ? GetContentSize(true) : height,
                top, margin.Top, margin.Bottom, (int)VerticalAlignment);
            absoluteLeft = (Parent?.GetAbsoluteLeft() ?? 0) + x;
            absoluteTop = (Parent?.GetAbsoluteTop() ?? 0) + y;
            arranged = (x, y, w, h);
            arrangedVersion = layoutVersion;
            return arranged;
        }

        /// <summary>
        /// The size on an axis without Width/Height when the control is not stretched; NaN fills the slot.
        /// </summary>
        protected virtual float GetContentSize(bool vertical) => float.NaN;

        // align: 0 = Left/Top, 1 = Right/Bottom, 2 = centred; 3 = Stretch, which with a set size starts at the margin
        // (the mode buttons of the function screen sit side by side in one cell, apart by a left margin).
        private static (float, float) Place(float start, float available, float size, float position, float margin1, float margin2, int align)
        {
            if (!float.IsNaN(position))
                return (position, float.IsNaN(size) ? Math.Max(0, available - position) : size);
            if (float.IsNaN(size))
                return (start + margin1, Math.Max(0, available - margin1 - margin2));
            if (align == 0 || align == 3)
                return (start + margin1, size);
            if (align == 1)
                return (start + available - margin2 - size, size);
            return (start + margin1 + (available - margin1 - margin2 - size) / 2, size);
        }

        /// <summary>
        /// Re-runs the layout; the layout is computed on demand, so this passes the call to the initialised children.
        /// </summary>
        public virtual void Invalidate()
        {
            foreach (var child in Children.OfType<Control>().ToList())
                if (child.IsInitialized)
                    child.Invalidate();
        }

        public override void Initialize()
        {
            foreach (var child in Children.ToList())
                if (!(child is Control control && control.IsInitialized))
                    child.Initialize();
            base.Initialize();
            IsInitialized = true;
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < Children.Count; i++)
                (Children[i] as IUpdateable)?.Update(gameTime);
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch batch, float alpha, Matrix transform)
        {
            alpha *= Alpha * (Enabled ? 1 : 0.5f);
            if (!IsVisible() || alpha <= 0)
                return;
            var device = batch.GraphicsDevice;
            var previous = clip;
            float x = GetAbsoluteLeft(), y = GetAbsoluteTop(), w = ActualWidth, h = ActualHeight;
            if (ScissorTest)
            {
                var topLeft = Vector2.Transform(new Vector2(x, y), transform);
                var bottomRight = Vector2.Transform(new Vector2(x + w, y + h), transform);
                var rect = new Microsoft.Xna.Framework.Rectangle((int)topLeft.X, (int)topLeft.Y,
                    (int)Math.Ceiling(bottomRight.X - topLeft.X), (int)Math.Ceiling(bottomRight.Y - topLeft.Y));
                clip = Microsoft.Xna.Framework.Rectangle.Intersect(rect, previous ?? device.Viewport.Bounds);
                device.ScissorRectangle = clip.Value;
            }

            BeginBatch(batch, transform);
            var back = CurrentBackground;
            if (back.A > 0)
                FillRect(batch, x, y, w, h, back * alpha);
            var b = BorderThickness;
            var border = CurrentBorderColor * alpha;
            if (border.A > 0)
            {
                FillRect(batch, x, y, b.Left, h, border);
                FillRect(batch, x + w - b.Right, y, b.Right, h, border);
                FillRect(batch, x, y, w, b.Top, border);
                FillRect(batch, x, y + h - b.Bottom, w, b.Bottom, border);
            }
            OnDraw(gameTime, batch, alpha);
            batch.End();

            foreach (var child in Children.OfType<Control>().OrderBy(c => c.DrawOrder).ToList())
                child.Draw(gameTime, batch, alpha, transform);

            if (ScissorTest)
            {
                // The device keeps this control's clip on return (drawing that follows is clipped to it),
                // unless an enclosing clip is restored.
                clip = previous;
                if (previous.HasValue)
                    device.ScissorRectangle = previous.Value;
            }
        }

        /// <summary>
        /// Draws the content between the background and the children; the batch is begun with the transform.
        /// </summary>
        protected virtual void OnDraw(GameTime gameTime, SpriteBatch batch, float alpha)
        {
        }

        protected virtual Color CurrentBackground => Background;

        protected virtual Color CurrentForeground => Foreground;

        protected virtual Color CurrentBorderColor => BorderColor;

        /// <summary>
        /// Begins the batch in design units, clipped when a ScissorTest control is being drawn.
        /// </summary>
        protected static void BeginBatch(SpriteBatch batch, Matrix transform)
        {
            // A state binds to one graphics device: made anew when the device is another.
            if (clipState == null || (clipState.GraphicsDevice != null && clipState.GraphicsDevice != batch.GraphicsDevice))
                clipState = new RasterizerState { ScissorTestEnable = true, CullMode = CullMode.None };
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None,
                clip.HasValue ? clipState : RasterizerState.CullNone, null, transform);
        }

        protected static void FillRect(SpriteBatch batch, float x, float y, float width, float height, Color color)
        {
            if (width > 0 && height > 0)
                batch.Draw(Textures.GetPixel(batch.GraphicsDevice), new Vector2(x, y), null, color, 0, Vector2.Zero,
                    new Vector2(width, height), SpriteEffects.None, 0);
        }

        protected void DrawString(SpriteBatch batch, string text, Vector2 position, Color color, float scale)
        {
            if (Font != null && !string.IsNullOrEmpty(text))
                batch.DrawString(Font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        protected Vector2 MeasureString(string text, float scale)
        {
            return Font == null || string.IsNullOrEmpty(text) ? Vector2.Zero : Font.MeasureString(text) * scale;
        }

        private List<Control> HitChildren(Vector2 position)
        {
            return Children.OfType<Control>().Where(c => c.Visible && c.Enabled && c.Alpha > 0 && c.HitTest(position)).ToList();
        }

        public virtual void OnTouchDown(TouchLocation state)
        {
            IsPressed = true;
            touched.Clear();
            foreach (var child in HitChildren(state.Position))
            {
                touched.Add(child);
                child.OnTouchDown(state);
            }
        }

        public virtual void OnTouchMove(TouchLocation state)
        {
            foreach (var child in HitChildren(state.Position).Union(touched).ToList())
                child.OnTouchMove(state);
        }

        public virtual void OnTouchUp(TouchLocation state)
        {
            var targets = HitChildren(state.Position).Union(touched).ToList();
            touched.Clear();
            IsPressed = false;
            foreach (var child in targets)
                child.OnTouchUp(state);
        }

        /// <summary>
        /// Clears the pressed and drag state of this control and all its descendants.
        /// </summary>
        public virtual void ResetTouchStates()
        {
            IsPressed = false;
            touched.Clear();
            foreach (var child in Children.OfType<Control>())
                child.ResetTouchStates();
        }

        /// <summary>
        /// Marks a style key as set locally, unless a style or a default is being applied.
        /// </summary>
        protected void Local([CallerMemberName] string property = null)
        {
            if (!styling)
            {
                locals.Add(property);
                triggerValues?.Remove(property);
            }
        }

        /// <summary>
        /// Sets values that styles may still override.
        /// </summary>
        protected void Default(Action set)
        {
            styling = true;
            set();
            styling = false;
        }

        /// <summary>
        /// Applies the style: its setters where no local value is set, then the setters of the triggers that
        /// match (they win over local values and are reverted once they no longer match).
        /// </summary>
        protected void ApplyStyle()
        {
            styling = true;
            if (triggerValues != null)
                foreach (var pair in triggerValues)
                    SetProperty(pair.Key, pair.Value);
            triggerValues = null;
            if (style != null)
            {
                foreach (var pair in style.Setters)
                    if (!locals.Contains(pair.Key))
                        SetProperty(pair.Key, pair.Value);
                foreach (var trigger in style.Triggers)
                {
                    if (!Equals(GetType().GetProperty(trigger.Property).GetValue(this), trigger.Value))
                        continue;
                    foreach (var pair in trigger.Setters)
                    {
                        triggerValues ??= new Dictionary<string, object>();
                        if (!triggerValues.ContainsKey(pair.Key))
                            triggerValues[pair.Key] = GetType().GetProperty(pair.Key).GetValue(this);
                        SetProperty(pair.Key, pair.Value);
                    }
                }
            }
            styling = false;
        }

        private void SetProperty(string property, object value)
        {
            GetType().GetProperty(property).SetValue(this, value);
        }
    }
}
