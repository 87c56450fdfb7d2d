/*
 * Shows the saved function names in a scrollable list, with DEL, CANCEL and LOAD buttons beneath
 * it, as a panel inside a graph screen. Initialize creates the controls, and LoadFunctionsAsync
 * must run after it, because it fills the list that Initialize creates from
 * Settings.Current.Functions. Choosing an entry enables LOAD and DEL. LOAD makes that function the
 * current F and closes the panel through the parent screen, while DEL removes it from the game and
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WPFLight;
using WPFLight.Components;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using System.Threading.Tasks;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using xFunc.Maths.Renderer;

namespace Graph3D
{
    public class FunctionsView : Control
    {
		private ListBox listBox;
		/// <summary>
		/// These are kept as fields because the selection handler turns their Enabled state on and
		/// off.
		/// </summary>
		private Button cmdLoad, cmdRemove;

		public FunctionsView(Game game, Control parent)
			: base(game, parent)
		{
			Width = 420;

			HorizontalAlignment = HorizontalAlignment.Left;
			VerticalAlignment = VerticalAlignment.Center;
		} 

		public override void Initialize()
		{
			cmdLoad = new Button(Game, this, Fonts.Large);
			cmdLoad.Text = "LOAD";
			cmdLoad.Width = 120;
			cmdLoad.Background = new Color(0.6f, 0.6f, 0.6f, 0.8f);
			cmdLoad.Foreground = Color.White;
			cmdLoad.Height = 55;
			cmdLoad.Alpha = 1;
			// LOAD starts disabled until listBox_SelectionChanged sees a non-empty selection.
			cmdLoad.Enabled = false;
			cmdLoad.VerticalAlignment = VerticalAlignment.Bottom;
			cmdLoad.HorizontalAlignment = HorizontalAlignment.Left;
			cmdLoad.FontScale = 0.35f;

			// The left margins place the bottom row side by side: DEL spans 10 to 115, CANCEL 135
			// to 255 and LOAD 265 to 385, all within the 420-wide panel.
			cmdLoad.Margin = new Thickness(265, 10, 10, 30);
			// The parent must be a Screens.GraphScreen, or the cast in this handler throws.
			cmdLoad.Click += (s, e) =>
			{
                // All three current functions are cleared so only F holds the loaded one.
                // FirstOrDefault leaves F null when no saved function has the selected name.
                Graph3DGame.Current.CurrentFunctionF = null;
                Graph3DGame.Current.CurrentFunctionG = null;
                Graph3DGame.Current.CurrentFunctionH = null;
                Graph3DGame.Current.CurrentFunctionF = Settings.Current.Functions.Where(f => f.Name == listBox.SelectedItem).FirstOrDefault();

				//Load Function
				((Screens.GraphScreen)Parent).HideFunctions();
			};
			Children.Add(cmdLoad);

			Button cmdCancel = new Button(Game, this, Fonts.Large);
			cmdCancel.Text = "CANCEL";
			cmdCancel.Width = 120;
			cmdCancel.Background = new Color(0.4f, 0.4f, 0.4f, 0.8f);
			cmdCancel.Foreground = Color.White;
			cmdCancel.Height = 55;
			cmdCancel.VerticalAlignment = VerticalAlignment.Bottom;
			cmdCancel.HorizontalAlignment = HorizontalAlignment.Left;
			cmdCancel.FontScale = 0.35f;

			cmdCancel.Margin = new Thickness(135, 10, 10, 30);
			cmdCancel.Enabled = true;
			cmdCancel.Click += (s, e) =>
			{
				((Screens.GraphScreen)Parent).HideFunctions();
			};
			Children.Add(cmdCancel);
			
			cmdRemove = new Button(Game, this, Fonts.Large);
			cmdRemove.Text = "DEL";
			cmdRemove.Width = 105;
			cmdRemove.Background = new Color(0.5f, 0.1f, 0.1f, 0.8f);
			cmdRemove.Foreground = Color.White;
			cmdRemove.Height = 55;
			cmdRemove.Alpha = 1;
			cmdRemove.FontScale = 0.35f;
			cmdRemove.Enabled = false;
			cmdRemove.Margin = new Thickness(10, 10, 10, 30);
			cmdRemove.VerticalAlignment = VerticalAlignment.Bottom;
			cmdRemove.HorizontalAlignment = HorizontalAlignment.Left;
			cmdRemove.Click += (s, e) =>
			{
				// The name is read first, because removing it from the list and clearing the
				// selection would lose it.
				string name = listBox.SelectedItem;
				//remove selected function
				Graph3DGame.Current.RemoveFunction(name);
                listBox.Items.Remove(name);
                // The selection is cleared so no removed name stays selected.
                listBox.SelectedItem = null;

                listBox.Refresh();
			};
			Children.Add(cmdRemove);
			
			listBox = new ListBox(Game, this, Fonts.Large);
			listBox.Background = new Color(0, 0, 0, 0.4f);
			listBox.BorderColor = new Color(1, 1, 1, 0.1f);
			listBox.BorderThickness = new Thickness(1);
			listBox.Margin = new Thickness(10, 10, 0, 10);
			listBox.Width = 380;
			listBox.VerticalAlignment = VerticalAlignment.Top;
			listBox.HorizontalAlignment = HorizontalAlignment.Left;
			listBox.FontScale = 0.4f;
			listBox.SelectionChanged += new EventHandler<EventArgs>(listBox_SelectionChanged);
			// The height is taken from ActualHeight once, here, and leaves 120 units at the bottom
			// for the button row, which is 55 high with a 30 bottom margin.
			listBox.Height = ActualHeight - 120;
			listBox.ScissorTest = true;
			Children.Add(listBox);

			base.Initialize();
		}

		void listBox_SelectionChanged(object sender, EventArgs e)
		{
			// Both buttons use the same test, so a null or empty selection disables LOAD and DEL
			// together.
			cmdLoad.Enabled = !String.IsNullOrEmpty(listBox.SelectedItem);
			cmdRemove.Enabled = !String.IsNullOrEmpty(listBox.SelectedItem);
		}
		
		public void LoadFunctionsAsync()
		{
			//Load all functions from settings
			listBox.VerticalOffset = 0;
			// Scroll position, items and selection are reset on the calling thread before the
			// background query starts.
			listBox.Items.Clear();
			listBox.SelectedItem = null;

			Task<string[]> loadTask = new Task<string[]>(() =>
			{
				// Blank names are dropped and duplicates collapse, so the names a, a, blank and b
				// give two entries, a and b.
				return Settings.Current.Functions
					.Where(f => !String.IsNullOrWhiteSpace(f.Name))
					.Select(f => f.Name).Distinct().ToArray();
			});
            // The continuation runs on the synchronization context captured at call time, so items
            // are added on the calling thread. Calling from a thread without a context makes
            // FromCurrentSynchronizationContext throw.
            loadTask.ContinueWith((t) =>
            {
                if (t.Result != null)
                {
                    if (t.IsCompleted && !t.IsFaulted && t.Exception == null)
                    {
                        foreach (string s in t.Result)
                        {
                            listBox.Items.Add(s);
                        }

                        listBox.Refresh();
                    }
                }
			}, TaskScheduler.FromCurrentSynchronizationContext());
			// The task is created cold, so nothing runs until Start, which comes after the
			// continuation is attached.
			loadTask.Start();
		}
    }
}
