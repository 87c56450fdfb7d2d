using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Graph3D;
using Graph3D.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using WPFLight.Components;
using Xunit;

/// <summary>
/// The real game, created as the activity creates it and stepped frame by frame on the game thread; touches go
/// in through TouchPanel as the touch-screen stand-in feeds them. Saved state and pictures live in a temp folder.
/// </summary>
sealed class GameRun : IDisposable
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "graph3d-jobtests-" + Environment.ProcessId);
    static readonly Action<int, TouchLocationState, Vector2, bool> AddEvent = typeof(TouchPanel)
        .GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) })
        .CreateDelegate<Action<int, TouchLocationState, Vector2, bool>>();

    public readonly Graph3DGame Game;

    static GameRun()
    {
        // IsolatedStorage lands under LocalApplicationData ($XDG_DATA_HOME); PHOTO under $EXTERNAL_STORAGE.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.Combine(Root, "sdcard"));
    }

    /// <summary>A fresh start; keepSettings starts again from what the last run saved, as a new process would.</summary>
    public GameRun(bool keepSettings = false)
    {
        if (!keepSettings && Directory.Exists(Root))
            Directory.Delete(Root, true);
        typeof(Settings).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // The program has one graphics device per process; the renderer's clip state is bound to the first one.
        var clip = typeof(xFunc.Maths.MathExtensions).GetField("ScissorEnabled", BindingFlags.NonPublic | BindingFlags.Static);
        clip.SetValue(null, new RasterizerState { ScissorTestEnable = true, CullMode = CullMode.None });
        Microsoft.Xna.Framework.Game.Activity = new Graph3DActivity();
        Game = new Graph3DGame();
        try
        {
            new AndroidGameActivity().SetContentView(Game.Window);
            Game.RunOneFrame();
            Until(() => Graph('F').Visible || Game.CurrentFunctionF == null);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>Runs body with a freshly started game, on the game thread.</summary>
    public static void Play(Action<GameRun> body) => GameThread.Run(() =>
    {
        using var run = new GameRun();
        body(run);
    });

    public T Screen<T>() where T : ScreenBase => Game.GetScreen<T>();

    public Graph3D.Components.Graph Graph(char name) => Get<Graph3D.Components.Graph>(Game, "graph" + name);

    public static T Get<T>(object o, string field) =>
        (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    public void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Game.RunOneFrame();
    }

    public void Until(Func<bool> done, double seconds = 20)
    {
        var watch = Stopwatch.StartNew();
        do
            Game.RunOneFrame();
        while (!done() && watch.Elapsed.TotalSeconds < seconds);
        Assert.True(done(), "timed out");
    }

    public static IEnumerable<Control> All(Control root) =>
        root.Children.OfType<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>The one shown, enabled control under root that matches.</summary>
    public static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
        All(root).OfType<T>().Single(c => c.IsVisible() && c.Enabled && c.Alpha > 0 && match(c));

    public static Button Key(Control root, string text, string exponent = null, string input = null) =>
        Find<Button>(root, b => b.Text == text && b.Exponent == exponent && b.InputText == input);

    public static Label Caption(Control root, string text) => Find<Label>(root, l => l.Text == text);

    public static Vector2 Center(Control c) =>
        new Vector2(c.GetAbsoluteLeft() + c.ActualWidth / 2, c.GetAbsoluteTop() + c.ActualHeight / 2);

    public void Touch(TouchLocationState state, Vector2 at)
    {
        AddEvent(0, state, at, false);   // a finger: each press gets a new touch id
        Game.RunOneFrame();
    }

    public void Drag(Vector2 from, Vector2 to)
    {
        Touch(TouchLocationState.Pressed, from);
        Touch(TouchLocationState.Moved, (from + to) / 2);
        Touch(TouchLocationState.Moved, to);
        Touch(TouchLocationState.Released, to);
        Game.RunOneFrame();
    }

    public void Tap(Vector2 at) => Drag(at, at);

    public void Tap(Control c) => Tap(Center(c));

    /// <summary>
    /// Taps keys of the current screen by label; "x^2", "x^3", "x^n" are the power keys, "*", "PI", "div",
    /// "sqrt", "root" the keys that insert those.
    /// </summary>
    public void Keys(params string[] keys)
    {
        foreach (var k in keys)
        {
            if (k.StartsWith("x^"))
                Tap(Key(Game.CurrentScreen, "x", k.Substring(2), k == "x^n" ? "^" : k.Substring(1)));
            else if (new[] { "*", "PI", "div", "sqrt", "root" }.Contains(k))
                Tap(Find<Button>(Game.CurrentScreen, b => b.InputText == k));
            else
                Tap(Key(Game.CurrentScreen, k));
        }
    }

    public void Dispose() => Game.Dispose();
}
