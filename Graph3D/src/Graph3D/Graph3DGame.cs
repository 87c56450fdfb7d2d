/*
 * Runs a full-screen 3D plotter for up to three surfaces (F, G and H) inside a translucent box
 * with axis labels, with on-screen pages layered over it. Initialize builds the graphs, the box
 * outline, the fade animations and the pages, then restores the saved functions, alphas and
 * ranges. Each Update reads touch input: a one-finger drag rotates the camera, a pinch zooms, and
 * taps go to the controls. It also decides whether the user is active, which fades the controls in
 * or out. Draw renders the whole frame into an off-screen target and copies it to the screen, and
 * a requested photo is read from that target. Deactivation writes the state back to Settings.
 */
using Graph3D.Components;
using Graph3D.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using WPFLight;
using WPFLight.Animations;
using WPFLight.Components;
using Microsoft.Xna.Framework.GamerServices;
using xFunc.Maths.Renderer;
using Plane = WPFLight.Components.Plane;

namespace Graph3D
{
    public class Graph3DGame : Game
    {

        /// <summary>
        /// Set to true as the very last step of Initialize. OnDeactivated checks it, so nothing is
        /// saved before the pages, graphs and settings have been set up.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Set when a drag starts in the graph's gesture area. It is cleared on any touch release
        /// and in UpdateUserState when no finger is down. While it is set, Draw stops advancing
        /// autoRotationTime, so the drag and the auto rotation do not fight.
        /// </summary>
        private bool stopAutoRotation = false;
        /// <summary>
        /// Null means no activity has been recorded yet. UpdateUserState treats null as activity
        /// and stamps the current game time. OnActivated sets it back to null.
        /// </summary>
        private TimeSpan? lastActionTime = null;
        /// <summary>
        /// Built on the first Draw from the viewport aspect ratio and reused after that.
        /// </summary>
        private Matrix? projection = null;
        /// <summary>
        /// Every frame is drawn into this target and then copied to the back buffer. SavePhoto
        /// reads its pixels. It has the preferred back-buffer size and is rebuilt at that size
        /// after a device reset.
        /// </summary>
        private RenderTarget2D renderTargetDefault;
        private Texture2D texBackground;
        /// <summary>
        /// Request flag. MakePhoto sets it, and Draw consumes it once the frame is complete in
        /// renderTargetDefault and the target is unbound.
        /// </summary>
        private bool makePhoto = false;
        /// <summary>
        /// Glyph models keyed by character: 'X', 'Y', 'Z', '-' and '0' to '9'. DrawGrid looks up
        /// every character of an integer label here, so the keys must cover every character an int
        /// can print as.
        /// </summary>
        private Dictionary<char, Model> texts;

        /// <summary>
        /// After 7 seconds with no touch on the graph page and no panel open, IsUserActive turns
        /// false and the controls fade.
        /// </summary>
        static readonly TimeSpan InactiveTime = TimeSpan.FromSeconds(7);
        static readonly Vector3 CAPTION_COLOR = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Built from the origin, Vector3.Forward and Vector3.Up, which works out to the identity
        /// matrix. Every 3D draw here uses it as its world matrix.
        /// </summary>
        static readonly Matrix world = Matrix.CreateWorld(Vector3.Zero, Vector3.Forward, Vector3.Up);
        /// <summary>
        /// Computed once in the constructor and passed to every 2D draw. Those draws lay things out
        /// in ScreenHelper.ORIGINAL_WIDTH by ORIGINAL_HEIGHT units.
        /// </summary>
        static Matrix SCALE_TRANSFORMATION;

        SpriteBatch spriteBatch;
        GraphicsDeviceManager graphics;

        /// <summary>
        /// The three surfaces are not added to Components; Draw draws them explicitly. Graph F also
        /// supplies the ranges used for the axis labels, and it is the function that
        /// SaveFunctionAsync stores.
        /// </summary>
        Graph3D.Components.Graph graphF;
        Graph3D.Components.Graph graphG;
        Graph3D.Components.Graph graphH;

        /// <summary>
        /// A full-screen black rectangle that is also kept out of Components. Update sets its alpha
        /// from alphaAnimation, and Draw paints it over the 3D scene to dim it while another page
        /// is open.
        /// </summary>
        WPFLight.Components.Rectangle rcBackground;
        /// <summary>
        /// Show overwrites From, To and Duration before every Begin it makes, including the first
        /// Show at the end of Initialize.
        /// </summary>
        FloatAnimation alphaAnimation;

        /// <summary>
        /// These run from 0.1 to 1 and from 1 to 0.1, each over 0.3 s. Draw takes the alpha from
        /// whichever one matches IsUserActive and applies it to 2D controls and to 3D components
        /// other than the box planes.
        /// </summary>
        FloatAnimation activeAnimation;
        FloatAnimation inactiveAnimation;
        bool isUserActiveState = false;
        /// <summary>
        /// Number of touches in the last raw TouchPanel read. It is left unchanged in frames where
        /// a gesture was read instead.
        /// </summary>
        int touchCount = 0;

        /// <summary>
        /// Grows only while RotationState is Running, and ToggleRotationState resets it to zero on
        /// resume.
        /// </summary>
        TimeSpan totalGameTime = TimeSpan.Zero;

        public bool IsUserActive
        {
            get { return this.isUserActiveState; }
            // An animation is started only when the value actually changes. UpdateUserState
            // assigns this every frame, so this check keeps the fade from restarting on each
            // frame.
            private set
            {
                if (this.isUserActiveState != value)
                {
                    if (value)
                    {
                        activeAnimation.Begin();
                    }
                    else
                    {
                        inactiveAnimation.Begin();
                    }
                    this.isUserActiveState = value;
                }
            }
        }

        /// <summary>
        /// Alpha for the axis letters and numbers drawn in DrawGrid. It is restored from and saved
        /// to Settings.
        /// </summary>
        float captionAlpha = 0;
        public float CaptionAlpha
        {
            get { return this.captionAlpha; }
            set { this.captionAlpha = value; }
        }
        /// <summary>
        /// These properties pass straight through to the graphs. They can only be used after
        /// Initialize has created graphF, graphG and graphH.
        /// </summary>
        public float SolidAlphaF
        {
            get { return this.graphF.SolidAlpha; }
            set { this.graphF.SolidAlpha = value; }
        }
        public float SolidAlphaG
        {
            get { return this.graphG.SolidAlpha; }
            set { this.graphG.SolidAlpha = value; }
        }
        public float SolidAlphaH
        {
            get { return this.graphH.SolidAlpha; }
            set { this.graphH.SolidAlpha = value; }
        }
        public float WireAlphaF
        {
            get { return this.graphF.WireAlpha; }
            set { this.graphF.WireAlpha = value; }
        }
        public float WireAlphaG
        {
            get { return this.graphG.WireAlpha; }
            set { this.graphG.WireAlpha = value; }
        }
        public float WireAlphaH
        {
            get { return this.graphH.WireAlpha; }
            set { this.graphH.WireAlpha = value; }
        }
        public bool IsContourEnabledF
        {
            get { return this.graphF.IsContourEnabled; }
            set { this.graphF.IsContourEnabled = value; }
        }
        public bool IsContourEnabledG
        {
            get { return this.graphG.IsContourEnabled; }
            set { this.graphG.IsContourEnabled = value; }
        }
        public bool IsContourEnabledH
        {
            get { return this.graphH.IsContourEnabled; }
            set { this.graphH.IsContourEnabled = value; }
        }
        public bool IsTouchDown
        {
            get { return touchCount > 0; }
        }
        /// <summary>
        /// Restored from Settings in Initialize and flipped by ToggleRotationState. While it is
        /// Running, Draw advances the auto-rotation clock.
        /// </summary>
        public RotationState RotationState { get; private set; }

        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed game.
        /// </summary>
        public static Graph3DGame Current { get; private set; }

        public ScreenBase CurrentScreen { get; private set; }
        List<ScreenBase> screens;

        private Function currentFunctionF = null;
        /// <summary>
        /// The change handler runs only for a real change. Assigning an instance that is a
        /// different reference but Equals the current one does nothing. Assigning null when a
        /// function is set does run the handler, which clears the graph.
        /// </summary>
        public Function CurrentFunctionF
        {
            get { return currentFunctionF; }
            set
            {
                // When value is null and the field is already null, the reference check fails
                // first and nothing happens. When value is not null, Equals decides.
                if (value != currentFunctionF && (value == null || !value.Equals(currentFunctionF)))
                {
                    currentFunctionF = value;
                    OnCurrentFunctionFChanged();
                }
            }
        }
        private Function currentFunctionG = null;
        public Function CurrentFunctionG
        {
            get { return currentFunctionG; }
            set
            {
                if (value != currentFunctionG && (value == null || !value.Equals(currentFunctionG)))
                {
                    currentFunctionG = value;
                    OnCurrentFunctionGChanged();
                }
            }
        }
        private Function currentFunctionH = null;
        public Function CurrentFunctionH
        {
            get { return currentFunctionH; }
            set
            {
                if (value != currentFunctionH && (value == null || !value.Equals(currentFunctionH)))
                {
                    currentFunctionH = value;
                    OnCurrentFunctionHChanged();
                }
            }
        }

        /// <summary>
        /// The constructor only sets up the device manager and display options; graphics resources
        /// are created in Initialize.
        /// </summary>
        public Graph3DGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Current = this;

            screens = new List<ScreenBase>();

            Content.RootDirectory = "Content";

            graphics.IsFullScreen = true;
            // 333333 ticks of 100 ns each is about 33.3 ms, which targets roughly 30 updates per
            // second.
            this.TargetElapsedTime = TimeSpan.FromTicks(333333);

            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;

            // The resolution is handed to ScreenHelper before the scale transform is taken from
            // it.
            ScreenHelper.SetScreenResolution(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            SCALE_TRANSFORMATION = ScreenHelper.GetScreenTransform();
        }

        /// <summary>
        /// Copies the FunctionScreen mode and angle setting, the rotation state, all three
        /// functions and all alpha values into Settings, then saves. Wire alpha is stored under the
        /// GridAlpha keys, and Initialize reads it back from the same keys.
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            if (initialized)
            {
                Settings.Current.AngleMeasurement = this.GetScreen<FunctionScreen>().AngleMeasurement;
                Settings.Current.AppMode = this.GetScreen<FunctionScreen>().Mode;
                Settings.Current.RotationState = this.RotationState;

                Settings.Current.LastFunctionF = this.CurrentFunctionF;
                Settings.Current.LastFunctionG = this.CurrentFunctionG;
                Settings.Current.LastFunctionH = this.CurrentFunctionH;

                Settings.Current.CaptionAlpha = this.CaptionAlpha;

                Settings.Current.SolidAlphaF = this.SolidAlphaF;
                Settings.Current.SolidAlphaG = this.SolidAlphaG;
                Settings.Current.SolidAlphaH = this.SolidAlphaH;

                Settings.Current.GridAlphaF = this.WireAlphaF;
                Settings.Current.GridAlphaG = this.WireAlphaG;
                Settings.Current.GridAlphaH = this.WireAlphaH;

                Settings.Current.Save();
            }
            base.OnDeactivated(sender, args);
        }
        /// <summary>
        /// Clearing the timestamp makes the next UpdateUserState count as fresh activity. The
        /// controls come back at full alpha and the 7-second timer starts again.
        /// </summary>
        protected override void OnActivated(object sender, EventArgs args)
        {
            this.lastActionTime = null;

            base.OnActivated(sender, args);
        }

        /// <summary>
        /// The order matters. The pages must be registered before the saved functions are assigned,
        /// because the function handlers call GetScreen&lt;FunctionScreen&gt;. base.Initialize
        /// initializes the added components and calls LoadContent, which loads the glyph models.
        /// Ranges are applied after the functions, since SetRange checks which functions are empty.
        /// </summary>
        protected override void Initialize()
        {
            Fonts.LoadContent(Content);
            WPFLight.Content.Textures.LoadContent(Content);
            xFunc.Maths.Renderer.Fonts.LoadContent(Content);
            xFunc.Maths.Renderer.Textures.LoadContent(Content);

            this.renderTargetDefault = new RenderTarget2D(
                this.GraphicsDevice, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            // After a device reset the render target and device states are rebuilt and each graph
            // is asked to reset. The old target is unbound and released first, so the new one is
            // never replacing a target that is still bound or left holding its surface.
            this.GraphicsDevice.DeviceReset += (_, __) =>
            {
                this.GraphicsDevice.SetRenderTarget(null);
                this.renderTargetDefault.Dispose();
                this.renderTargetDefault = new RenderTarget2D(
                    this.GraphicsDevice, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
                this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                this.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                this.GraphicsDevice.Indices = null;
                this.GraphicsDevice.SetVertexBuffer(null);

                this.graphF.Reset();
                this.graphG.Reset();
                this.graphH.Reset();
            };

            // While a graph loads, it is hidden and the GraphScreen loading indicator is on;
            // Loaded reverses both. The three graphs share that one indicator, so whichever
            // Loading or Loaded event fires last decides its state.
            this.graphF = new Graph3D.Components.Graph(this, Color.Blue, Color.Red);
            this.graphF.Initialize();
            this.graphF.Loading += (s, e) =>
            {
                this.graphF.Visible = false;
                this.GetScreen<GraphScreen>().SetIsLoading(true);
            };
            this.graphF.Loaded += (s, e) =>
            {
                this.graphF.Visible = true;
                this.GetScreen<GraphScreen>().SetIsLoading(false);
            };

            this.graphG = new Graph3D.Components.Graph(this, Color.Violet, Color.Green);
            this.graphG.Initialize();
            this.graphG.Loading += (s, e) =>
            {
                this.graphG.Visible = false;
                this.GetScreen<GraphScreen>().SetIsLoading(true);
            };
            this.graphG.Loaded += (s, e) =>
            {
                this.graphG.Visible = true;
                this.GetScreen<GraphScreen>().SetIsLoading(false);
            };

            this.graphH = new Graph3D.Components.Graph(this, Color.White, Color.RosyBrown);
            this.graphH.Initialize();
            this.graphH.Loading += (s, e) =>
            {
                this.graphH.Visible = false;
                this.GetScreen<GraphScreen>().SetIsLoading(true);
            };
            this.graphH.Loaded += (s, e) =>
            {
                this.graphH.Visible = true;
                this.GetScreen<GraphScreen>().SetIsLoading(false);
            };

            //ground
            float baseDistance = 0.04f;
            // l and baseDistance are reused below for the upright edges, with different meanings
            // there.
            float l = 11;
            Color planeColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);
            // The floor and top outlines are drawn at y = -10, 0 and 10. At z = +/-5 they are
            // lines along x, 11.5 long at y = 0 and 10 long at y = +/-10, and each line is a thin
            // quad 0.04 thick in y. The second loop draws lines along z at x = +/-5, using the
            // last length set.
            for (int j = -10; j <= 10; j = j + 10)
            {
                // The loop walks eleven values, but only the two ends, i = -5 and 5, add a plane.
                for (int i = -5; i <= 5; i++)
                {
                    if (i == -5 || i == 5)
                    {
                        if (j == 0)
                        {
                            l = 11.5f;
                        }
                        else
                        {
                            l = 10;
                        }
                        // The four corners differ only in x, from -l/2 to l/2, and in y, at j plus
                        // or minus 0.02. For j = 0 that is a strip from x = -5.75 to 5.75.
                        Components.Add(new Plane(this, new Vector3(-l / 2, (baseDistance / 2) + j, i), new Vector3(l / 2, (baseDistance / 2) + j, i),
                                                          new Vector3(-l / 2, (-baseDistance / 2) + j, i), new Vector3(l / 2, (-baseDistance / 2) + j, i), planeColor));
                    }
                }
                for (int i = -5; i <= 5; i++)
                {
                    if (i == -5 || i == 5)
                    {
                        Components.Add(new Plane(this, new Vector3(i, (baseDistance / 2) + j, -l / 2), new Vector3(i, (baseDistance / 2) + j, l / 2),
                                                          new Vector3(i, (-baseDistance / 2) + j, -l / 2), new Vector3(i, (-baseDistance / 2) + j, l / 2), planeColor));
                    }
                }
            }

            // These are the four upright edges of the box, at the corners x = -5 and 5, z = -5 and 5,
            // spanning y from -10 to 10. Here l is the edge thickness and baseDistance is the
            // distance between the corners.
            l = 0.04f;
            baseDistance = 10;
            // Worked numbers for this edge: x runs from -5.02 to -4.98, y runs from 5 + 5 = 10
            // down to -5 - 5 = -10, and z is -5. The last two edges add 10 to x, which puts them
            // at x = 5.
            Components.Add(new Plane(this, new Vector3(-l / 2 - baseDistance / 2, (baseDistance / 2) + 5, -5), new Vector3(l / 2 - baseDistance / 2, (baseDistance / 2) + 5, -5),
                                  new Vector3(-l / 2 - baseDistance / 2, (-baseDistance / 2) - 5, -5), new Vector3(l / 2 - baseDistance / 2, (-baseDistance / 2) - 5, -5), planeColor));
            Components.Add(new Plane(this, new Vector3(-l / 2 - baseDistance / 2, (baseDistance / 2) + 5, 5), new Vector3(l / 2 - baseDistance / 2, (baseDistance / 2) + 5, 5),
                                          new Vector3(-l / 2 - baseDistance / 2, (-baseDistance / 2) - 5, 5), new Vector3(l / 2 - baseDistance / 2, (-baseDistance / 2) - 5, 5), planeColor));
            Components.Add(new Plane(this, new Vector3(-l / 2 - baseDistance / 2 + 10, (baseDistance / 2) + 5, -5), new Vector3(l / 2 - baseDistance / 2 + 10, (baseDistance / 2) + 5, -5),
                                          new Vector3(-l / 2 - baseDistance / 2 + 10, (-baseDistance / 2) - 5, -5), new Vector3(l / 2 - baseDistance / 2 + 10, (-baseDistance / 2) - 5, -5), planeColor));
            Components.Add(new Plane(this, new Vector3(-l / 2 - baseDistance / 2 + 10, (baseDistance / 2) + 5, 5), new Vector3(l / 2 - baseDistance / 2 + 10, (baseDistance / 2) + 5, 5),
                                          new Vector3(-l / 2 - baseDistance / 2 + 10, (-baseDistance / 2) - 5, 5), new Vector3(l / 2 - baseDistance / 2 + 10, (-baseDistance / 2) - 5, 5), planeColor));

            // Both animations are added to Components so they get updated each frame. Only the
            // IsUserActive setter starts them.
            activeAnimation = new FloatAnimation(this, 0.100f, 1.0f, TimeSpan.FromSeconds(0.3f), false);
            Components.Add(activeAnimation);
            inactiveAnimation = new FloatAnimation(this, 1.0f, 0.100f, TimeSpan.FromSeconds(0.3f), false);
            Components.Add(inactiveAnimation);

            this.alphaAnimation = new FloatAnimation(this,
                0f,
                0.8f,
                TimeSpan.FromMilliseconds(300), false);
            this.rcBackground = new WPFLight.Components.Rectangle(this, null);
            this.rcBackground.Width = ScreenHelper.ORIGINAL_WIDTH;
            this.rcBackground.Height = ScreenHelper.ORIGINAL_HEIGHT;
            this.rcBackground.Background = Color.Black;
            this.rcBackground.Initialize();
            Components.Add(this.alphaAnimation);

            // Pages start hidden. AddScreen also puts them in Components, so Draw paints them
            // after the box planes and animations, in the order they were added here.
            AddScreen(new GraphScreen(this) { Visible = false });
            AddScreen(new FunctionScreen(this) { Visible = false });
            AddScreen(new SaveScreen(this) { Visible = false });

            base.Initialize();

            // These assignments go through the property setters, so each non-null function runs
            // its change handler and is passed on to its graph.
            this.CurrentFunctionF = Settings.Current.LastFunctionF;
            this.CurrentFunctionG = Settings.Current.LastFunctionG;
            this.CurrentFunctionH = Settings.Current.LastFunctionH;
            this.SolidAlphaF = Settings.Current.SolidAlphaF;
            this.SolidAlphaG = Settings.Current.SolidAlphaG;
            this.SolidAlphaH = Settings.Current.SolidAlphaH;
            this.WireAlphaF = Settings.Current.GridAlphaF;
            this.WireAlphaG = Settings.Current.GridAlphaG;
            this.WireAlphaH = Settings.Current.GridAlphaH;
            this.CaptionAlpha = Settings.Current.CaptionAlpha;
            this.RotationState = Settings.Current.RotationState;


            // This is the first Show. It makes GraphScreen current, turns on pinch gestures and
            // starts the 0.23 to 0 fade.
            this.Show<GraphScreen>();
            this.LoadRangeSettings();
            this.initialized = true;

        }
        /// <summary>
        /// With auto on, at most one graph gets the default flag: the first of F, G and H, in that
        /// order, whose function is set and not empty. For example, if F is null and both G and H
        /// have functions, only G gets it. With auto off, all three flags are false.
        /// </summary>
        private void SetRange(float minX, float maxX, float minY, float maxY, float minZ, float maxZ, bool auto)
        {
            bool setDefaults = false;
            bool setDefaultsG = false;
            bool setDefaultsH = false;
            if (auto)
            {
                if (this.CurrentFunctionF != null && !this.CurrentFunctionF.IsEmpty())
                {
                    setDefaults = true;
                }
                if (!setDefaults && this.CurrentFunctionG != null && !this.CurrentFunctionG.IsEmpty())
                {
                    setDefaultsG = true;
                }
                if (!setDefaults && !setDefaultsG && this.CurrentFunctionH != null && !this.CurrentFunctionH.IsEmpty())
                {
                    setDefaultsH = true;
                }
            }


            this.graphF.SetRange(minX, maxX, minY, maxY, minZ, maxZ, setDefaults);
            this.graphG.SetRange(minX, maxX, minY, maxY, minZ, maxZ, setDefaultsG);
            this.graphH.SetRange(minX, maxX, minY, maxY, minZ, maxZ, setDefaultsH);
        }

        /// <summary>
        /// Each axis is symmetric around zero. For example, RangeX = 10 gives minX = -10 and maxX =
        /// 10. All three graphs get the same bounds.
        /// </summary>
        public void LoadRangeSettings()
        {
            bool autoRange = Settings.Current.AutoRange;
            int minX = -Settings.Current.RangeX;
            int maxX = Settings.Current.RangeX;
            int minY = -Settings.Current.RangeY;
            int maxY = Settings.Current.RangeY;
            int minZ = -Settings.Current.RangeZ;
            int maxZ = Settings.Current.RangeZ;

            this.SetRange(minX, maxX, minY, maxY, minZ, maxZ, autoRange);
        }

        /// <summary>
        /// SpriteBatch, background and glyph models are loaded here. XNA calls this from
        /// base.Initialize, which comes before the settings and the first DrawGrid.
        /// </summary>
        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(GraphicsDevice);
            WPFLight.Content.Textures.LoadContent(Content);

            texBackground = this.Content.Load<Texture2D>("Background");

            texts = new Dictionary<char, Model>();
            texts['X'] = this.Content.Load<Model>("X");
            texts['Y'] = this.Content.Load<Model>("Y");
            texts['Z'] = this.Content.Load<Model>("Z");
            texts['-'] = this.Content.Load<Model>("Minus");
            for (int i = 0; i < 10; i++)
            {
                // i.ToString()[0] makes the keys '0' to '9', and each glyph is loaded from the
                // asset named after its digit.
                texts[i.ToString()[0]] = this.Content.Load<Model>(i.ToString());
            }
        }

        protected override void UnloadContent()
        {
            this.spriteBatch.Dispose();
            this.texBackground.Dispose();
        }

        /// <summary>
        /// Each call handles either one queued gesture or the raw touch state, never both. In a
        /// gesture frame touchCount keeps its previous value.
        /// </summary>
        private void ReadTouchStates()
        {
            if (TouchPanel.IsGestureAvailable)
            {
                GestureSample sample = TouchPanel.ReadGesture();

                switch (sample.GestureType)
                {
                    case GestureType.Pinch:
                        {
                            // Subtracting each finger's delta gives its position in the previous
                            // sample, so the ratio compares the finger spread now with the spread
                            // before.
                            Vector2 previousPosA = sample.Position - sample.Delta;
                            Vector2 previousPosB = sample.Position2 - sample.Delta2;

                            float distCurrent = Vector2.Distance(sample.Position, sample.Position2);
                            float distPrev = Vector2.Distance(previousPosA, previousPosB);

                            float ratio = distCurrent / distPrev;

                            // The camera distance scales with zoomFactor, so spreading the fingers
                            // moves the camera in. For example, a spread growing from 100 to 125
                            // gives a ratio of 1.25, and zoomFactor is multiplied by 0.8.
                            zoomFactor *= 1 / ratio;
                        }
                        break;
                }
            }
            else
            {
                TouchCollection touchCollection = TouchPanel.GetState();

                this.touchCount = touchCollection.Count;

                foreach (TouchLocation touchLocation in touchCollection)
                {
                    if (touchLocation.State == TouchLocationState.Pressed)
                    {
                        this.OnTouchDown(touchLocation);
                    }
                    else if (touchLocation.State == TouchLocationState.Moved)
                    {
                        this.OnTouchMove(touchLocation);
                    }
                    else if (touchLocation.State == TouchLocationState.Released)
                    {
                        this.OnTouchUp(touchLocation);
                    }
                }

                // When the finger count changes to zero, the current page's touch tracking is
                // reset. The count is remembered, so the reset happens once per release.
                if (lastTouchCount != touchCount)
                {
                    if (touchCount == 0)
                    {
                        this.CurrentScreen.ResetTouchStates();
                    }
                    lastTouchCount = touchCount;
                }
            }
        }

        /// <summary>
        /// Acts only when exactly one finger is down. Every enabled, visible control whose own
        /// parent, if any, is also visible and enabled gets the touch when its hit test passes.
        /// This is not limited to the topmost control. The touch is converted with
        /// ScreenHelper.Unproject before hit testing.
        /// </summary>
        private void OnTouchDown(TouchLocation touchLocation)
        {
            if (touchCount == 1)
            {
                touchLocation = WPFLight.ScreenHelper.Unproject(touchLocation);
                var controls = from c in Components
                               where c is Control
                               where ((Control)c).Enabled && ((Control)c).Visible
                               let control = ((Control)c)
                               where control.Parent == null || (control.Parent.Visible && control.Parent.Enabled)
                               select control;

                foreach (var ctl in controls)
                {
                    if (ctl.HitTest(touchLocation.Position))
                    {
                        ctl.OnTouchDown(touchLocation);
                    }
                }

                if (this.CurrentScreen is GraphScreen && ((GraphScreen)this.CurrentScreen).IsGestureArea(touchLocation.Position))
                {
                    // The start values fold in the current rotation, so OnTouchMove can compute
                    // currentRot = start - position. For example, with currentRotX at 30 and a
                    // touch at x = 200, mouseStartX is 230; dragging to x = 250 gives currentRotX
                    // = -20.
                    this.moveTouchId = touchLocation.Id;
                    this.mouseStartX = this.currentRotX + touchLocation.Position.X;
                    this.mouseStartY = this.currentRotY + touchLocation.Position.Y;
                    stopAutoRotation = true;
                }
            }
        }

        /// <summary>
        /// The finger being tracked rotates the view, but only while GraphScreen is current. Any
        /// other single touch is passed to the controls it hits.
        /// </summary>
        private void OnTouchMove(TouchLocation touchLocation)
        {
            if (touchCount == 1)
            {
                touchLocation = WPFLight.ScreenHelper.Unproject(touchLocation);
                if (touchLocation.Id == this.moveTouchId)
                {
                    if (this.CurrentScreen is GraphScreen)
                    {
                        this.currentRotX = this.mouseStartX - touchLocation.Position.X;
                        this.currentRotY = this.mouseStartY - touchLocation.Position.Y;

                        // Draw divides this by 100, so the clamp keeps the tilt between -1.2 and
                        // 1.6 radians.
                        if (this.currentRotY > 160f)
                        {
                            this.currentRotY = 160f;
                        }
                        if (this.currentRotY < -120f)
                        {
                            this.currentRotY = -120f;
                        }
                    }
                }
                else
                {
                    var controls = from c in Components
                                   where c is Control
                                   where ((Control)c).Enabled && ((Control)c).Visible
                                   let control = ((Control)c)
                                   where control.Parent == null || (control.Parent.Visible && control.Parent.Enabled)
                                   select control;

                    foreach (var ctl in controls)
                    {
                        if (ctl.HitTest(touchLocation.Position))
                        {
                            ctl.OnTouchMove(touchLocation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike down and move, this handles releases no matter how many fingers are down. Every
        /// release also clears stopAutoRotation.
        /// </summary>
        private void OnTouchUp(TouchLocation touchLocation)
        {
            TouchLocation currentTouchLocation = WPFLight.ScreenHelper.Unproject(touchLocation);
            this.stopAutoRotation = false;
            var controls = from c in Components
                           where c is Control
                           where ((Control)c).Enabled && ((Control)c).Visible
                           let control = ((Control)c)
                           where control.Parent == null || (control.Parent.Visible && control.Parent.Enabled)
                           select control;

            foreach (var ctl in controls)
            {
                if (ctl.HitTest(currentTouchLocation.Position))
                {
                    ctl.OnTouchUp(currentTouchLocation);
                }
            }
        }

        /// <summary>
        /// Touch is read before UpdateUserState so the activity check sees this frame's finger
        /// count. Storyboard animations are advanced before the components update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (this.RotationState == RotationState.Running)
            {
                totalGameTime += gameTime.ElapsedGameTime;
            }

            // On any page other than the graph, Back returns to the graph page. On the graph page
            // the button is ignored here.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed &&
                !(this.CurrentScreen is GraphScreen))
            {
                this.Show<GraphScreen>();
            }

            this.ReadTouchStates();

            this.rcBackground.Alpha = this.alphaAnimation.GetCurrentValue();
            this.rcBackground.Update(gameTime);

            UpdateUserState(gameTime);
            Storyboard.UpdateActive(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Touching, being on another page, or having no recorded action counts as activity: the
        /// timestamp is stamped and the method returns early. Otherwise an open panel keeps the
        /// user active without moving the timestamp. With no panel open, activity lapses 7 s after
        /// the last stamp. For example, a last touch at 10 s is still active at 17 s and inactive
        /// at 17.5 s.
        /// </summary>
        private void UpdateUserState(GameTime gameTime)
        {
            if (touchCount > 0 || !(this.CurrentScreen is GraphScreen) || !this.lastActionTime.HasValue)
            {
                this.IsUserActive = true;
                this.lastActionTime = gameTime.TotalGameTime;
                return;
            }
            else
            {
                if (((GraphScreen)CurrentScreen).IsOpenViewEnabled == true ||
                    ((GraphScreen)CurrentScreen).IsOptionsViewEnabled == true ||
                    ((GraphScreen)CurrentScreen).IsInfoViewEnabled == true)
                {
                    this.IsUserActive = true;
                }
                else
                {
                    this.IsUserActive = gameTime.TotalGameTime - this.lastActionTime <= InactiveTime;
                }
            }

            // This point is reached only when no finger is down, so auto rotation resumes here.
            if (this.touchCount == 0)
            {
                this.stopAutoRotation = false;
            }
        }

        /// <summary>
        /// The frame is drawn into renderTargetDefault in this order: background picture, axis
        /// labels, graphs G, H and F, the dimming rectangle, then all components. The target is
        /// then copied to the screen.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(this.renderTargetDefault);
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, RasterizerState.CullNone, null,
                              SCALE_TRANSFORMATION);
            // The background picture is tinted to 70 % white and drawn with opaque blending, then
            // the 3D content is layered on top of it.
            spriteBatch.Draw(this.texBackground, new Microsoft.Xna.Framework.Rectangle(0, 0, ScreenHelper.ORIGINAL_WIDTH, ScreenHelper.ORIGINAL_HEIGHT),
                             Color.White * 0.7f);
            spriteBatch.End();

            // Auto rotation turns the view by 0.1 radian per second of autoRotationTime. For
            // example, 10 s of running subtracts 1 radian. The clock advances after rotX is read,
            // so each tick shows up in the next frame.
            this.rotX = this.currentRotX / 100.0f - (float)(this.autoRotationTime.TotalSeconds) * 0.1f;
            if (this.RotationState == RotationState.Running && this.stopAutoRotation == false)
            {
                this.autoRotationTime += gameTime.ElapsedGameTime;
            }

            // The last-value fields start as NaN. NaN never equals a number, so the first frame
            // always builds the view matrix; later frames rebuild it only after rotation or zoom
            // changes.
            bool changeView = false;
            if (lastRotX != rotX)
            {
                rotateX = Quaternion.CreateFromAxisAngle(Vector3.Up, rotX);
                lastRotX = rotX;
                changeView = true;
            }
            if (lastRotY != currentRotY)
            {
                rotateY = Quaternion.CreateFromAxisAngle(Vector3.Right, currentRotY / 100.0f);
                lastRotY = currentRotY;
                changeView = true;
            }

            Vector3 cameraPosition;

            if (changeView || lastZoom != zoomFactor)
            {
                // The start position (0, 4, 12) is about 12.65 units from the origin. After
                // rotation it is scaled by zoomFactor, so zoomFactor 0.8 puts the camera about
                // 10.1 units away, still looking at the origin.
                cameraPosition = Vector3.Transform(startPosition, Matrix.CreateFromQuaternion(rotateX * rotateY));
                cameraPosition = Vector3.Transform(cameraPosition, Matrix.CreateScale(this.zoomFactor));

                this.view = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);
                lastZoom = zoomFactor;
            }

            if (projection == null)
            {
                // The field of view is 1 radian, with near and far planes at 1 and 500.
                this.projection = Matrix.CreatePerspectiveFieldOfView(1.0f, this.GraphicsDevice.Viewport.AspectRatio, 1.0f, 500.0f);
            }

            this.DrawGrid(world, this.view, (Matrix)this.projection);

            // Graph F is drawn last. An exception from any graph draw is printed and the frame
            // carries on, so the graphs after the failing one are skipped for that frame.
            try
            {
                graphG.Draw(gameTime, world, view, (Matrix)projection, 1.0f);
                graphH.Draw(gameTime, world, view, (Matrix)projection, 1.0f);
                graphF.Draw(gameTime, world, view, (Matrix)projection, 1.0f);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            this.rcBackground.Draw(gameTime, spriteBatch, 1.0f, SCALE_TRANSFORMATION);

            float alpha = this.IsUserActive ? this.activeAnimation.GetCurrentValue() : this.inactiveAnimation.GetCurrentValue();

            foreach (IGameComponent component in this.Components)
            {
                // The box planes always draw at full alpha, while controls and other 3D components
                // use the activity fade.
                if (component is IDrawable2D)
                {
                    ((IDrawable2D)component).Draw(gameTime, spriteBatch, alpha, SCALE_TRANSFORMATION);
                }
                else if (component is IDrawable3D)
                {
                    ((IDrawable3D)component).Draw(gameTime, world, view, (Matrix)projection, component is Plane ? 1.0f : alpha);
                }
            }

            // The target is unbound before SavePhoto reads it and before it is drawn as a texture.
            this.GraphicsDevice.SetRenderTarget(null);

            if (this.makePhoto)
            {
                // Any failure while saving is swallowed and the flag is cleared, so each request
                // gets one attempt.
                try
                {
                    SavePhoto();
                }
                catch
                {

                }

                this.makePhoto = false;
            }

            // The finished frame is copied at its own size to the top-left of the back buffer,
            // with no scale transform.
            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.Opaque,
                null,
                DepthStencilState.None,
                RasterizerState.CullNone);

            spriteBatch.Draw(this.renderTargetDefault, Vector2.Zero, Color.White);

            spriteBatch.End();

        }

        readonly Vector3 startPosition = new Vector3(0, 4, 12);
        float zoomFactor = 1f;
        float lastRotX = float.NaN;
        float lastRotY = float.NaN;
        float lastZoom = float.NaN;
        /// <summary>
        /// Draws the axis letters and the tick labels with glyph models. Each label is turned by
        /// the same two camera angles and then moved to its tick. Glyphs are 110 model units apart;
        /// at scale 0.0025 that is 0.275 world units. Negative values start at -110, which places
        /// the minus sign left of where a positive label's first digit sits.
        /// </summary>
        private void DrawGrid(Matrix world, Matrix view, Matrix projection)
        {
            this.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            this.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            texts['Y'].Draw(world *
                            Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                            Matrix.CreateRotationY(rotX) *
                            Matrix.CreateScale(0.004f) *
                            Matrix.CreateTranslation(7.0f, 0.0f, 0.0f),
                            view, projection, CAPTION_COLOR, CaptionAlpha);

            string lastLabel = null;
            for (int i = -5; i <= 5; i++)
            {
                // All label values come from graph F's ranges. Here the tick index is given to
                // MapRange with 5 and -5 in reverse order compared with the X loops, and the
                // labels sit at x = 5.8 along z = i.
                float posV = Helper.MapRange(i, 5, -5, this.graphF.GetMinY(), this.graphF.GetMaxY());
                // NaN and infinite values are skipped because they cannot be turned into integer
                // text.
                if (float.IsNaN(posV) || float.IsInfinity(posV)) continue;
                // A label with more than two digits blanks the tick after it. For example, the
                // values 100, 120 and 140 draw "100", skip 120, then draw "140".
                if (lastLabel != null && lastLabel.Replace("-", "").Length > 2)
                {
                    lastLabel = null;
                    continue;
                }
                // The cast truncates toward zero, so nearby ticks in a narrow range can produce
                // the same text. The check on the next line draws a repeated label only once.
                string word = ((int)posV).ToString();
                if (word == lastLabel) continue;
                int x = posV < 0.00f ? -110 : 0;
                foreach (var c in word)
                {
                    texts[c].Draw(world *
                                  Matrix.CreateTranslation(x, 0.0f, 0.0f) *
                                  Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                                  Matrix.CreateRotationY(rotX) *
                                  Matrix.CreateScale(0.0025f) *
                                  Matrix.CreateTranslation(5.8f, 0.0f, i),
                                  view, projection, CAPTION_COLOR, CaptionAlpha);
                    x += 110;
                }
                lastLabel = word;
            }


            texts['Y'].Draw(world *
                            Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                            Matrix.CreateRotationY(rotX) *
                            Matrix.CreateScale(0.004f) *
                            Matrix.CreateTranslation(-7.0f, 0.0f, 0.0f),
                            view, projection, CAPTION_COLOR, CaptionAlpha);

            // Same labels as the first row, mirrored to x = -5.8 on the other side of the box.
            lastLabel = null;
            for (int i = -5; i <= 5; i++)
            {
                float posV = Helper.MapRange(i, 5, -5, this.graphF.GetMinY(), this.graphF.GetMaxY());
                if (float.IsNaN(posV) || float.IsInfinity(posV)) continue;
                if (lastLabel != null && lastLabel.Replace("-", "").Length > 2)
                {
                    lastLabel = null;
                    continue;
                }
                string word = ((int)posV).ToString();
                if (word == lastLabel) continue;
                int x = posV < 0.00f ? -110 : 0;
                foreach (var c in word)
                {
                    texts[c].Draw(world *
                                  Matrix.CreateTranslation(x, 0.0f, 0.0f) *
                                  Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                                  Matrix.CreateRotationY(rotX) *
                                  Matrix.CreateScale(0.0025f) *
                                  Matrix.CreateTranslation(-5.8f, 0.0f, i),
                                  view, projection, CAPTION_COLOR, CaptionAlpha);
                    x += 110;
                }
                lastLabel = word;
            }
            texts['X'].Draw(world *
                            Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                            Matrix.CreateRotationY(rotX) *
                            Matrix.CreateScale(0.004f) *
                            Matrix.CreateTranslation(0.0f, 0.0f, 7.0f),
                            view, projection, CAPTION_COLOR, CaptionAlpha);

            lastLabel = null;
            for (int i = -5; i <= 5; i++)
            {
                // X labels map the tick index in ascending order onto graph F's x range and sit at
                // z = 5.8, one per unit of x.
                float posV = Helper.MapRange(i, -5, 5, this.graphF.GetMinX(), this.graphF.GetMaxX());
                if (float.IsNaN(posV) || float.IsInfinity(posV)) continue;
                if (lastLabel != null && lastLabel.Replace("-", "").Length > 2)
                {
                    lastLabel = null;
                    continue;
                }
                string word = ((int)posV).ToString();
                if (word == lastLabel) continue;
                int x = posV < 0.00f ? -110 : 0;
                foreach (var c in word)
                {
                    texts[c].Draw(world *
                                  Matrix.CreateTranslation(x, 0.0f, 0.0f) *
                                  Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                                  Matrix.CreateRotationY(rotX) *
                                  Matrix.CreateScale(0.0025f) *
                                  Matrix.CreateTranslation(i, 0.0f, 5.8f),
                                  view, projection, CAPTION_COLOR, CaptionAlpha);
                    x += 110;
                }
                lastLabel = word;
            }
            texts['X'].Draw(world *
                            Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                            Matrix.CreateRotationY(rotX) *
                            Matrix.CreateScale(0.004f) *
                            Matrix.CreateTranslation(0.0f, 0.0f, -7.0f),
                            view, projection, CAPTION_COLOR, CaptionAlpha);

            // Same labels mirrored to z = -5.8.
            lastLabel = null;
            for (int i = -5; i <= 5; i++)
            {
                float posV = Helper.MapRange(i, -5, 5, this.graphF.GetMinX(), this.graphF.GetMaxX());
                if (float.IsNaN(posV) || float.IsInfinity(posV)) continue;
                if (lastLabel != null && lastLabel.Replace("-", "").Length > 2)
                {
                    lastLabel = null;
                    continue;
                }
                string word = ((int)posV).ToString();
                if (word == lastLabel) continue;
                int x = posV < 0.00f ? -110 : 0;
                foreach (var c in word)
                {
                    texts[c].Draw(world *
                                  Matrix.CreateTranslation(x, 0.0f, 0.0f) *
                                  Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                                  Matrix.CreateRotationY(rotX) *
                                  Matrix.CreateScale(0.0025f) *
                                  Matrix.CreateTranslation(i, 0.0f, -5.8f),
                                  view, projection, CAPTION_COLOR, CaptionAlpha);
                    x += 110;
                }
                lastLabel = word;
            }
            texts['Z'].Draw(world *
                            Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                            Matrix.CreateRotationY(rotX) *
                            Matrix.CreateScale(0.004f) *
                            Matrix.CreateTranslation(-8.0f, 0.0f, -6.0f),
                            view, projection, CAPTION_COLOR, CaptionAlpha);
            lastLabel = null;
            // Z labels use 21 ticks stacked at heights -10 to 10, to match the box's vertical
            // extent. They have no rule for blanking after wide labels, but repeated labels are
            // still dropped.
            for (int i = -10; i <= 10; i++)
            {
                float posV = Helper.MapRange(i, -10, 10, this.graphF.GetMinZ(), this.graphF.GetMaxZ());
                if (float.IsNaN(posV) || float.IsInfinity(posV)) continue;
                string word = ((int)posV).ToString();
                if (word == lastLabel) continue;
                int x = posV < 0.00f ? -110 : 0;
                foreach (var c in word)
                {
                    texts[c].Draw(world *
                                  Matrix.CreateTranslation(x, 0.0f, 0.0f) *
                                  Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                                  Matrix.CreateRotationY(rotX) *
                                  Matrix.CreateScale(0.0025f) *
                                  Matrix.CreateTranslation(-6.8f, i, -6.0f),
                                  view, projection, CAPTION_COLOR, CaptionAlpha);
                    x += 110;
                }
                lastLabel = word;
            }

            texts['Z'].Draw(world *
                            Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                            Matrix.CreateRotationY(rotX) *
                            Matrix.CreateScale(0.004f) *
                            Matrix.CreateTranslation(8.0f, 0.0f, 6.0f),
                            view, projection, CAPTION_COLOR, CaptionAlpha);
            lastLabel = null;
            // Same column mirrored to the opposite corner, at x = 6.8 and z = 6.0.
            for (int i = -10; i <= 10; i++)
            {
                float posV = Helper.MapRange(i, -10, 10, this.graphF.GetMinZ(), this.graphF.GetMaxZ());
                if (float.IsNaN(posV) || float.IsInfinity(posV)) continue;
                string word = ((int)posV).ToString();
                if (word == lastLabel) continue;
                int x = posV < 0.00f ? -110 : 0;
                foreach (var c in word)
                {
                    texts[c].Draw(world *
                                  Matrix.CreateTranslation(x, 0.0f, 0.0f) *
                                  Matrix.CreateRotationX(this.currentRotY / 100.0f) *
                                  Matrix.CreateRotationY(rotX) *
                                  Matrix.CreateScale(0.0025f) *
                                  Matrix.CreateTranslation(6.8f, i, 6.0f),
                                  view, projection, CAPTION_COLOR, CaptionAlpha);
                    x += 110;
                }
                lastLabel = word;
            }
        }

        /// <summary>
        /// mouseStart holds rotation plus touch position from the start of a drag. currentRot is
        /// the drag rotation in touch units; Draw divides it by 100 to get radians.
        /// </summary>
        float mouseStartX = 0, mouseStartY = 0;
        float currentRotX = 0, currentRotY = 0;
        /// <summary>
        /// Only advances while rotation is Running and no drag is in progress. It is not reset on
        /// resume, so rotation continues from where it stopped.
        /// </summary>
        TimeSpan autoRotationTime = TimeSpan.Zero;
        float rotX = 0;
        Quaternion rotateX;
        Quaternion rotateY;
        Matrix view;

        int lastTouchCount = 0;
        bool mousePressed = false;
        /// <summary>
        /// Touch id of the drag that controls rotation. It is set on touch-down inside the graph's
        /// gesture area.
        /// </summary>
        int moveTouchId = -1;

        /// <summary>
        /// Copies the function's angle setting to the FunctionScreen. It then sets the static
        /// SwapVariables render option, true for parametric and spherical functions and false
        /// otherwise, before handing the function to graph F. A null function clears graph F and
        /// hides it.
        /// </summary>
        private void OnCurrentFunctionFChanged()
        {
            if (this.CurrentFunctionF != null)
            {
                this.GetScreen<FunctionScreen>().AngleMeasurement = this.CurrentFunctionF.AngleMeasurement;

                if (this.CurrentFunctionF.GetFnType() == FunctionType.Parametric)
                {
                    xFunc.Maths.Renderer.RenderOptions.SwapVariables(true);
                    this.graphF.SetFunction(this.CurrentFunctionF);
                }
                else if (this.CurrentFunctionF.GetFnType() == FunctionType.Spherical)
                {
                    xFunc.Maths.Renderer.RenderOptions.SwapVariables(true);
                    this.graphF.SetFunction(this.CurrentFunctionF);
                }
                else
                {
                    xFunc.Maths.Renderer.RenderOptions.SwapVariables(false);
                    this.graphF.SetFunction(this.CurrentFunctionF);
                }
            }
            else
            {
                this.graphF.SetFunction(null);
                this.graphF.Visible = false;
            }
        }

        /// <summary>
        /// Only Cartesian functions are given to graph G. A non-Cartesian, non-null function leaves the
        /// old surface in the graph.
        /// </summary>
        private void OnCurrentFunctionGChanged()
        {
            if (this.CurrentFunctionG != null)
            {
                this.GetScreen<FunctionScreen>().AngleMeasurement = this.CurrentFunctionG.AngleMeasurement;

                if (this.CurrentFunctionG.GetFnType() == FunctionType.Cartesian)
                {
                    xFunc.Maths.Renderer.RenderOptions.SwapVariables(false);
                    this.graphG.SetFunction(this.CurrentFunctionG);
                }
            }
            else
            {
                this.graphG.SetFunction(null);
                this.graphG.Visible = false;
            }
        }

        /// <summary>
        /// Only Cartesian functions are given to graph H. A non-Cartesian, non-null function leaves the
        /// old surface in the graph.
        /// </summary>
        private void OnCurrentFunctionHChanged()
        {
            if (this.CurrentFunctionH != null)
            {
                this.GetScreen<FunctionScreen>().AngleMeasurement = this.CurrentFunctionH.AngleMeasurement;

                if (this.CurrentFunctionH.GetFnType() == FunctionType.Cartesian)
                {
                    xFunc.Maths.Renderer.RenderOptions.SwapVariables(false);
                    this.graphH.SetFunction(this.CurrentFunctionH);
                }
            }
            else
            {
                this.graphH.SetFunction(null);
                this.graphH.Visible = false;
            }
        }

        /// <summary>
        /// A linear search that returns the first registered page assignable to T, or null.
        /// Show&lt;T&gt; calls Show on the result, so T must be registered through AddScreen.
        /// </summary>
        public T GetScreen<T>() where T : ScreenBase
        {
            foreach (ScreenBase screen in this.screens)
            {
                if (screen is T)
                {
                    return (T)screen;
                }
            }
            return null;
        }

        /// <summary>
        /// The page is registered in three places: the lookup list, the Open and Closed events, and
        /// Components for updating and drawing.
        /// </summary>
        private void AddScreen(ScreenBase screen)
        {
            this.screens.Add(screen);
            screen.Open += this.OnOpenScreen;
            screen.Closed += this.OnClosedScreen;
            Components.Add(screen);
        }

        /// <summary>
        /// Does nothing when T is already current. Otherwise it hides the old page, shows the new
        /// one and restarts the dimming fade. Going to the graph page fades the dimming from 0.23
        /// to 0 and enables pinch. Going anywhere else fades it from 0 to 0.23 and turns gestures
        /// off.
        /// </summary>
        public void Show<T>() where T : ScreenBase
        {
            T screen = this.GetScreen<T>();
            if (screen != this.CurrentScreen)
            {
                if (this.CurrentScreen != null)
                    this.CurrentScreen.Hide();
                this.CurrentScreen = screen;
                screen.Show();

                if (screen is GraphScreen)
                {
                    this.alphaAnimation.From = 0.23f;
                    this.alphaAnimation.To = 0.0f;
                    this.alphaAnimation.Duration = TimeSpan.FromMilliseconds(200);

                    TouchPanel.EnabledGestures = GestureType.Pinch;
                }
                else
                {
                    this.alphaAnimation.From = 0f;
                    this.alphaAnimation.To = 0.23f;
                    this.alphaAnimation.Duration = TimeSpan.FromMilliseconds(200);

                    TouchPanel.EnabledGestures = GestureType.None;
                }

                this.alphaAnimation.Begin();
            }
        }

        private void OnOpenScreen(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing any page other than GraphScreen returns to the graph page.
        /// </summary>
        private void OnClosedScreen(object sender, EventArgs e)
        {
            if (!(sender is GraphScreen))
            {
                this.Show<GraphScreen>();
            }
        }

        /// <summary>
        /// Opens the system keyboard asynchronously. The entered name arrives in
        /// OnEndShowKeyboardInput.
        /// </summary>
        public void ShowInputScreen()
        {
            Guide.BeginShowKeyboardInput(PlayerIndex.One, "Title", "Enter your function-name.", string.Empty, OnEndShowKeyboardInput, null);
        }

        private void OnEndShowKeyboardInput(IAsyncResult result)
        {
            string inputText = Guide.EndShowKeyboardInput(result);
            // Empty or whitespace-only input is dropped without saving.
            if (!string.IsNullOrWhiteSpace(inputText))
            {
                this.SaveFunctionAsync(inputText);
            }
        }

        /// <summary>
        /// Runs on a task thread. It copies the current F function under the new name, removes the
        /// first stored function that already has that name, and adds the copy. CurrentFunctionF
        /// must be set; otherwise the task faults and nothing is stored.
        /// </summary>
        public void SaveFunctionAsync(string name)
        {
            Task.Factory.StartNew(() =>
            {
                Function function = this.CurrentFunctionF.Copy();
                function.Name = name;
                if (Settings.Current.Functions.Where(f => f.Name == name).Count() > 0)
                {
                    Settings.Current.Functions.Remove(Settings.Current.Functions.Where(f => f.Name == name).First());
                }
                Settings.Current.Functions.Add(function);
            });
        }

        public void RemoveFunction(string name)
        {
            // Removes only the first function with the name. If none matches, nothing changes.
            if (Settings.Current.Functions.Where(f => f.Name == name).Count() > 0)
            {
                Settings.Current.Functions.Remove(Settings.Current.Functions.Where(f => f.Name == name).First());
            }
        }

        /// <summary>
        /// Pausing keeps both clocks. Resuming resets totalGameTime only, so the view keeps its
        /// current angle and rotation continues from it.
        /// </summary>
        public void ToggleRotationState()
        {
            if (this.RotationState == RotationState.Running)
            {
                this.RotationState = RotationState.Paused;
            }
            else
            {
                this.totalGameTime = TimeSpan.Zero;
                this.RotationState = RotationState.Running;
            }
        }

        /// <summary>
        /// Only sets the flag; the capture happens in the next Draw once the frame is finished.
        /// </summary>
        public void MakePhoto()
        {
            this.makePhoto = true;
        }

        /// <summary>
        /// Copies the render target into a bitmap and writes it as a JPEG at quality 100 to the
        /// public Pictures folder. The file name carries a prefix and a timestamp. The pixel array
        /// matches the target because both use the preferred back-buffer size.
        /// </summary>
        private void SavePhoto()
        {
            Color[] backBuffer = new Color[graphics.PreferredBackBufferWidth * graphics.PreferredBackBufferHeight];
            renderTargetDefault.GetData<Color>(backBuffer);


            // Each pixel is packed as A, R, G, B from the high byte to the low byte, the layout
            // Argb8888 SetPixels takes. For example, A = 255, R = 255, G = 128, B = 0 packs to
            // 0xFFFF8000. Any alpha of 128 or more sets the sign bit, which is expected.
            int[] backBuffer32 = new int[backBuffer.Length];
            int index = 0;
            foreach (Color c in backBuffer)
            {
                int color32 = 0;
                color32 |= c.A << 24;
                color32 |= c.R << 16;
                color32 |= c.G << 8;
                color32 |= c.B;
                backBuffer32[index] = color32;
                index++;
            }

            using Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight, Android.Graphics.Bitmap.Config.Argb8888);
            bitmap.SetPixels(backBuffer32, 0, graphics.PreferredBackBufferWidth, 0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);

            Java.IO.File dir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
            // FileMode.Create overwrites a file with the same name, which happens only when two
            // photos are taken within the same second.
            using (FileStream fs = new FileStream(
              Path.Combine(dir.AbsolutePath, "VisualGraph3D " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".jpg"), FileMode.Create))
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, fs);
            }
        }
    }
}
