/*
 * Lays a menu bar, a pause toggle, a photo button and two labels over the 3D graph, and slides
 * three panels (functions, options, info) in and out with 250 ms float animations. The OPEN,
 * OPTIONS and "?" radio buttons share the MENU group, and their CheckedChanged handlers start a
 * fade toward 1 or 0 from the animation's current value. Each frame, Update reads the three
 * animation values and, only when one has changed, moves and fades the matching panel and related
 * controls. IsGestureArea walks the same controls to decide whether a touch belongs to a visible
 * control or falls through to the graph.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using WPFLight.Animations;
using WPFLight.Components;
using xFunc.Maths.Renderer;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Graph3D.Screens
{
	public class GraphScreen : ScreenBase
	{
		/// <summary>
		/// NaN compares unequal to every float, so the first Update applies the layout for the
		/// animations' starting values instead of skipping it as unchanged.
		/// </summary>
		float lastFunctionsValue = Single.NaN;
		float lastOptionsValue = Single.NaN;
		float lastInfoValue = Single.NaN;
		/// <summary>
		/// Set to 1 - functionsValue in Update, so it drops to 0 while the functions panel is fully
		/// shown.
		/// </summary>
		float expressionAlpha;
		
		FloatAnimation fadeAnimation;
		FloatAnimation fadeOptions;
		FloatAnimation fadeInfo;
		
		Grid gridRoot;
		Label lblLoading, lblFunction;
		Button cmdFunction, cmdSave;
		RadioButton cmdOpen, cmdOptions, cmdInfo;
		CheckButton cmdContour;
		Button cmdSavePhoto;
		CheckButton chkPause;
		FunctionsView functionsView;
		Views.OptionsView optionsView;
		Views.InfoView infoView;
		StackPanel menuPanel;

		#region ctor

		public GraphScreen (Game game) : base (game)
		{
			this.DrawOrder = 1;
			// Each animation runs 0 to 1 over 250 ms; the Show and Hide methods later overwrite
			// From and To to fade in either direction.
			fadeAnimation = new FloatAnimation(game, 0, 1, TimeSpan.FromMilliseconds(250));
			fadeOptions = new FloatAnimation(game, 0, 1, TimeSpan.FromMilliseconds(250));
			fadeInfo = new FloatAnimation(game, 0, 1, TimeSpan.FromMilliseconds(250));
			Children.Add(fadeOptions);
			Children.Add(fadeAnimation);
			Children.Add(fadeInfo);

			// Sized from the screen's ActualWidth and ActualHeight at construction, so it covers
			// the whole screen area.
			gridRoot = new Grid (game, this)
			{
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = ActualWidth,
				Height = ActualHeight
			};
			Children.Add (gridRoot);

			//stack panel for menu (open, save, function, options)
			menuPanel = new StackPanel (game, gridRoot)
			{
				Orientation = Orientation.Horizontal,
				Margin = new Thickness(12),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Right,
				Height = 60,
				Width = 615,
			};
			gridRoot.Children.Add (menuPanel);

			//open button
			cmdOpen = new RadioButton (game, menuPanel, Fonts.Large)
			{
				GroupName = "MENU",
				Text = "OPEN",
				Margin = new Thickness (5),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 115,
				Height = 50,
				Background = new Color(0.3f, 0.3f, 0.3f, 0.8f),
				CheckedBackground = new Color(0.45f, 0.45f, 0.45f, 0.8f),
				Foreground = Color.White,
				CheckedForeground = Color.White,
				Alpha = 0.9f,
				TextLeft = 15,
				TextTop = 9,
				FontScale = 0.3f,
				TextShadow = false,
				Visible = true,
				Uncheckable = true,
			};
			
			// Checking OPEN slides in the functions panel and unchecking slides it out; OPTIONS
			// and the info button handle their own panels in the same way.
			cmdOpen.CheckedChanged += 
				(s, e) => { 
					if(cmdOpen.IsChecked){
						ShowFunctions();
					}else{
						HideFunctions();
					}
				}; 
			
			menuPanel.Children.Add (cmdOpen);
			
			//save button
			cmdSave = new Button (game, menuPanel, Fonts.Large)
			{
				Text = "SAVE",
				Margin = new Thickness (5),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 115,
				Height = 50,
				Background = new Color(0.3f, 0.3f, 0.3f, 0.8f),
				Foreground = Color.White,
				Alpha = 0.9f,
				TextLeft = 15,
				TextTop = 9,
				FontScale = 0.3f,
				TextShadow = false,
				Visible = true,
			};
			
			cmdSave.Click += (s, e) => {
				Graph3DGame.Current.ShowInputScreen();	
			};

			menuPanel.Children.Add (cmdSave);
			
			//function button
			cmdFunction = new Button (game, menuPanel, Fonts.Large)
			{
				Text = "FUNCTION",
				Margin = new Thickness (5),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 145,
				Height = 50,
				Background = new Color(0.3f, 0.3f, 0.3f, 0.8f),
				Foreground = Color.White,
				Alpha = 0.9f,
				TextLeft = 15,
				TextTop = 9,
				FontScale = 0.3f,
				TextShadow = false,
			};
				
			cmdFunction.Click += (s, e) => {
				// Clears all three menu toggles first so any open panel fades out before the
				// function screen is shown.
				cmdOpen.IsChecked = false;
				cmdInfo.IsChecked = false;
				cmdOptions.IsChecked = false;
				var screen = Graph3DGame.Current.GetScreen<FunctionScreen>();
				// A null current function is passed as null; otherwise the function screen
				// receives the result of Copy() and not the current object itself.
				screen.FunctionF = 
					Graph3DGame.Current.CurrentFunctionF == null ? null : 
						Graph3DGame.Current.CurrentFunctionF.Copy();
				
				screen.FunctionG = 
					Graph3DGame.Current.CurrentFunctionG == null ? null : 
						Graph3DGame.Current.CurrentFunctionG.Copy();
				
				screen.FunctionH = 
					Graph3DGame.Current.CurrentFunctionH == null ? null : 
						Graph3DGame.Current.CurrentFunctionH.Copy();
				
				Graph3DGame.Current.Show<FunctionScreen>();
			};
			
			menuPanel.Children.Add (cmdFunction);
			
			//options button
			cmdOptions = new RadioButton (game, menuPanel, Fonts.Large)
			{
				Text = "OPTIONS",
				GroupName = "MENU",
				Margin = new Thickness (5),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 135,
				Height = 50,
				Background = new Color(0.3f, 0.3f, 0.3f, 0.8f),
				CheckedBackground = new Color(0.45f, 0.45f, 0.45f, 0.8f),
				Foreground = Color.White,
				CheckedForeground = Color.White,
				Alpha = 0.9f,
				TextLeft = 15,
				TextTop = 9,
				FontScale = 0.3f,
				TextShadow = false,
				Uncheckable = true,
			};
			
			cmdOptions.CheckedChanged += 
				(s, e) => { 
					if(cmdOptions.IsChecked){
						ShowOptions();
					}else{
						HideOptions();
					}
				}; 
			
			menuPanel.Children.Add (cmdOptions);

			//info button
			cmdInfo = new RadioButton(game, menuPanel, Fonts.Large)
			{
				GroupName = "MENU",
				Text = "?",
				Margin = new Thickness(5),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 50,
				Height = 50,
				Background = new Color(0.3f, 0.3f, 0.3f, 0.8f),
				CheckedBackground = new Color(0.45f, 0.45f, 0.45f, 0.8f),
				Foreground = Color.White,
				CheckedForeground = Color.White,
				Alpha = 0.9f,
				TextLeft = 15,
				TextTop = 9,
				FontScale = 0.3f,
				TextShadow = false,
				Visible = true,
				Uncheckable=true,
			};

			cmdInfo.CheckedChanged +=
				(s, e) =>
				{
					if (cmdInfo.IsChecked)
					{
						ShowInfo();
					}
					else
					{
						HideInfo();
					}
				};

			menuPanel.Children.Add(cmdInfo);

			//pause
			chkPause = new CheckButton (game, gridRoot, Fonts.Large)
			{
				Text = ">",
				Margin = new Thickness (30),
				VerticalAlignment = VerticalAlignment.Bottom,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 80,
				Height = 50,
				CheckedBackground = new Color(0.2f, 0.2f, 0.2f, 0.8f),
				CheckedForeground = Color.White,
				Background = new Color(0.4f, 0.4f, 0.4f),
				Foreground = Color.White,
				Alpha = 0.8f,
				FontScale = 0.6f,
				TextShadow = false,
				Visible = true,
			};
			
			// Click toggles graph rotation through the game; the button's own checked state is its
			// only on-screen record of the rotation state.
			chkPause.Click += 
				(s, e) => Graph3DGame.Current.ToggleRotationState();
			
			gridRoot.Children.Add (chkPause);

			//expression
			lblFunction = new Label (game, gridRoot, Fonts.Large)
			{
				Margin = new Thickness(40, 100, 0, 0),
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Width = 725,
				Height = 380,
				FontScale = 0.3f,
				Alpha = 0.8f,
				Foreground = Color.White,
				Visible = false,
			};

			gridRoot.Children.Add (lblFunction);

			//loading
			
			lblLoading = new Label (game, gridRoot, Fonts.Large)
			{
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Right,
				Margin = new Thickness(0, 110, 30, 0),
				FontScale = 0.4f,
				Alpha = 0.7f,
				Foreground = Color.White,
				Text = "LOADING GRAPH",
				Width = 290,
			};
			gridRoot.Children.Add (lblLoading);

			//save photo button
			cmdSavePhoto = new Button (game, gridRoot, Fonts.Large)
			{
				Text = "PHOTO",
				Margin = new Thickness (30),
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Bottom,
				Width = 140,
				Height = 50,
				Background = new Color (35, 124, 197, 80),
				Foreground = Color.White,
				Alpha = 1f,
				TextLeft = 15,
				TextTop = 9,
				FontScale = 0.3f,
				Visible = true,
			};
			
			cmdSavePhoto.Click += (s, e) => {
				Graph3DGame.Current.MakePhoto ();	
			};
			gridRoot.Children.Add (cmdSavePhoto);

			//options
			optionsView = new Views.OptionsView(game, this);
			// These panels are children of the screen rather than of gridRoot, so IsGestureArea
			// reaches them through its first loop.
			Children.Add(optionsView);

			//info
			infoView = new Views.InfoView(game, this);
			Children.Add(infoView);

			//open
			functionsView = new FunctionsView (game, this);
			Children.Add(functionsView);
		}

		#endregion
		/// <summary>
		/// Set only by ShowFunctions and HideFunctions, not read from cmdOpen, because both methods
		/// are public and can run without the button being clicked.
		/// </summary>
		public bool IsOpenViewEnabled
		{
			get;
			private set;
		}

		/// <summary>
		/// Unlike the functions panel, this reports the button's checked state, which turns false
		/// as soon as the fade-out starts.
		/// </summary>
		public bool IsOptionsViewEnabled
		{
			get
			{
				return cmdOptions.IsChecked;
			}
		}

		public bool IsInfoViewEnabled
		{
			get
			{
				return cmdInfo.IsChecked;
			}
		}

		public void SetTitle(string title)
		{
			lblFunction.Text = title;
		}

		public void SetIsLoading(bool isLoading)
		{
			lblLoading.Visible = isLoading;
		}

		void ShowOptions()
		{
			// Starting from the current value lets a reversed fade continue smoothly; hiding at
			// 0.6 fades 0.6 to 0 instead of jumping.
			fadeOptions.From = fadeOptions.GetCurrentValue ();
			fadeOptions.To = 1;
			fadeOptions.Begin ();
		}

		void HideOptions()
		{
			// Keeps the button unchecked so IsOptionsViewEnabled reports false while the panel
			// fades out.
			cmdOptions.IsChecked = false;
			fadeOptions.From = fadeOptions.GetCurrentValue();
			fadeOptions.To = 0;
			fadeOptions.Begin();
		}

		void ShowInfo()
		{
			fadeInfo.From = fadeInfo.GetCurrentValue();
			fadeInfo.To = 1;
			fadeInfo.Begin();
		}

		void HideInfo()
		{
			cmdInfo.IsChecked = false;
			fadeInfo.From = fadeInfo.GetCurrentValue();
			fadeInfo.To = 0;
			fadeInfo.Begin();
		}

		public void ShowFunctions()
		{
			IsOpenViewEnabled = true;
			// The saved-functions list is reloaded each time the panel is opened, before the
			// slide-in starts.
			functionsView.LoadFunctionsAsync();
			fadeAnimation.From = fadeAnimation.GetCurrentValue ();
			fadeAnimation.To = 1;
			fadeAnimation.Begin ();
		}

		public void HideFunctions()
		{
			IsOpenViewEnabled = false;
			// Keeps the OPEN button in step with the panel when another screen hides the panel
			// directly.
			this.cmdOpen.IsChecked = false;
			fadeAnimation.From = fadeAnimation.GetCurrentValue();
			fadeAnimation.To = 0;
			fadeAnimation.Begin();
		}

		public override void Update(GameTime gameTime)
		{
			// Layout is rewritten only when an animation value changes, so idle frames leave
			// control positions untouched.
			float functionsValue = fadeAnimation.GetCurrentValue ();

			if (functionsValue != lastFunctionsValue) {
				// Slides the panel in from the left edge. At functionsValue = 0 it sits one full
				// width off screen, and at 0.5 with a 420 wide panel Left is -210.
				functionsView.Left = - functionsView.ActualWidth * (1 - functionsValue);
				functionsView.Alpha = functionsValue;
				
				// Controls under the sliding panel fade in the opposite direction; at
				// functionsValue 0.25 they sit at alpha 0.75.
				cmdOpen.Alpha = 1 - functionsValue;
				cmdSave.Alpha = 1 - functionsValue;

				expressionAlpha = 1 - functionsValue;
				
				lblFunction.Alpha = 1 - functionsValue;
				chkPause.Alpha = 1 - functionsValue;

				lastFunctionsValue = functionsValue;
			}

			float optionsValue = fadeOptions.GetCurrentValue();

			if (optionsValue != lastOptionsValue) {
				// Slides in from the right edge. At optionsValue = 0 Left equals the screen width
				// (off screen), and at 1 the right edge of the panel meets the screen edge.
				optionsView.Left = ActualWidth - optionsView.ActualWidth * optionsValue;
				optionsView.Alpha = optionsValue;
				lastOptionsValue = optionsValue;
			}

			float infoValue = fadeInfo.GetCurrentValue();

			if (infoValue != lastInfoValue)
			{
				// Uses the same right-edge slide as the options panel, so both panels occupy the
				// same area when shown.
				infoView.Left = ActualWidth - infoView.ActualWidth * infoValue;
				infoView.Alpha = infoValue;
				lastInfoValue = infoValue;
			}
			// Called after the layout update, so the children are updated with this frame's
			// positions and alphas.
			base.Update(gameTime);
		}

		/// <summary>
		/// Returns true when a touch at position should go to the graph (rotation etc.) rather than to a
		/// control.
		/// </summary>
		public bool IsGestureArea (Vector2 position)
		{
			// A touch outside the screen rectangle is never treated as a graph gesture.
			Rectangle rect = new Rectangle(0, 0, (int)ActualWidth, (int)ActualHeight);
			if (rect.Contains((int)position.X, (int)position.Y)) {
				// OfType skips non-control children such as the animations. gridRoot is skipped
				// because it is sized to the whole screen; its children are tested one by one in
				// the next loop. Alpha > 0 lets a panel faded fully out stop blocking touches.
				foreach (Control c in Children.OfType<Control>()) {
					if (c.Visible && c.Alpha > 0 && c != gridRoot && c.HitTest (position)) {
						return false;		
					}
				}
				
				foreach (Control c in gridRoot.Children.OfType<Control>()) {
					// Hidden or fully transparent overlay controls, such as the loading label
					// after SetIsLoading(false), let the touch through to the graph.
					if (c.Visible && c.Alpha > 0 && c.HitTest (position)) {
						return false;		
					}
				}
				
				// Reached only when no visible control under the point has a nonzero alpha, so the
				// touch goes to the graph.
				return true;
			}
			
			return false;
		}

	}
}
