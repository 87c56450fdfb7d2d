/*
 * End-to-end tests that start the whole game with Play and drive it the way a user would, through
 * taps, drags, touches and named keys. They wait on frames or on Until conditions, because the
 * screens animate and the graphs build in the background. They then read the game's state, partly
 * through members fetched by name with Get. Each test covers one job: the default graph and its
 * rotation, entering formulas in the editor, parametric and spherical surfaces, the calculator,
 * simplification and derivatives, opening and saving functions, photos, the options and info
 * panels, restoring state after the app is left, and fading the controls when idle.
 */
using System;
using System.IO;
using System.Linq;
using Graph3D;
using Graph3D.Components;
using Graph3D.Screens;
using Graph3D.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SkiaSharp;
using WPFLight.Animations;
using WPFLight.Components;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using Xunit;
using static GameRun;

/// <summary>The program's jobs, each through the running game and its touch path.</summary>
public class JobTests
{
    /// <summary>
    /// Drags and touches that should reach only the graph are made at this point.
    /// </summary>
    static readonly Vector2 Empty = new Vector2(400, 300);   // on the graph, under no control

    /// <summary>
    /// Every value check uses the point x = 0.7, y = 1.3, the same x and y the expected values are
    /// written with.
    /// </summary>
    static double At(Function f) => f.Compute(0.7, 1.3);

    static Label Result(GameRun run) => Get<Label>(run.Screen<FunctionScreen>(), "lblResult");

    static ExpressionContainer Editor(GameRun run) => Get<ExpressionContainer>(run.Screen<FunctionScreen>(), "container");

    // the results panel slides the keypad away and back: taps wait until it has moved
    static void Ok(GameRun run)
    {
        run.Frames(6);
        run.Keys("OK");
        run.Frames(6);
    }

    /// <summary>
    /// Taps at the given fraction of the bar's width, measured from its left edge, halfway down the
    /// bar.
    /// </summary>
    static void Slide(GameRun run, TrackBar bar, float fraction) =>
        run.Tap(new Vector2(bar.GetAbsoluteLeft() + fraction * bar.ActualWidth, Center(bar).Y));

    /// <summary>
    /// The bar is the single TrackBar among the siblings of the caption with that text.
    /// </summary>
    static TrackBar BarBy(Control root, string label) =>
        Caption(root, label).Parent.Children.OfType<TrackBar>().Single();

    [Fact]
    public void StartShowsDefaultSurfaceRotating() => Play(run =>
    {
        var g = run.Game;
        var f = run.Graph('F');
        Assert.IsType<GraphScreen>(g.CurrentScreen);
        Assert.Equal("sin(x)+cos(y)", g.CurrentFunctionF.GetZFnString());
        Assert.Null(g.CurrentFunctionG);
        Assert.Null(g.CurrentFunctionH);
        // sampled over x, y in [-5, 5] (the axis labels read these), Z taken from the data
        Assert.Equal(new[] { -5f, 5f, -5f, 5f }, new[] { f.GetMinX(), f.GetMaxX(), f.GetMinY(), f.GetMaxY() });
        Assert.InRange(f.GetMinZ(), -2f, -1.95f);
        Assert.InRange(f.GetMaxZ(), 1.95f, 2f);
        // A full mesh, with 2 triangles per cell and 3 indices per triangle, shows that no sample
        // of the default surface was dropped.
        Assert.Equal(2 * Graph.Segments * Graph.Segments * 3, f.Current.Triangles.Length);
        Assert.Equal(0.45f, g.CaptionAlpha);
        Assert.False(All(g.CurrentScreen).OfType<Label>().Single(l => l.Text == "LOADING GRAPH").Visible);
        // rotX falling over five frames shows the automatic rotation is running.
        float angle = Get<float>(g, "rotX");
        run.Frames(5);
        Assert.True(Get<float>(g, "rotX") < angle);
    });

    [Fact]
    public void DragRotatesAndPauseStopsRotation() => Play(run =>
    {
        var g = run.Game;
        // Dragging 100 left and 40 up sets the rotations to the positive offsets 100 and 40.
        run.Drag(Empty, Empty - new Vector2(100, 40));
        Assert.Equal(100f, Get<float>(g, "currentRotX"));
        Assert.Equal(40f, Get<float>(g, "currentRotY"));

        // The same ">" key pauses the rotation and then resumes it.
        run.Tap(Key(g.CurrentScreen, ">"));
        Assert.Equal(RotationState.Paused, g.RotationState);
        float angle = Get<float>(g, "rotX");
        run.Frames(5);
        Assert.Equal(angle, Get<float>(g, "rotX"));

        run.Tap(Key(g.CurrentScreen, ">"));
        Assert.Equal(RotationState.Running, g.RotationState);
        run.Frames(5);
        Assert.NotEqual(angle, Get<float>(g, "rotX"));
    });

    [Fact]
    public void EditorPlotsThreeSurfacesAndRefusesInvalidEntry() => Play(run =>
    {
        var g = run.Game;
        run.Keys("FUNCTION");
        Assert.IsType<FunctionScreen>(g.CurrentScreen);
        // The expected value is 7 sin x + cosh y − ln x: the second hyp press gives a plain minus,
        // and the trailing 2nd, 9 and DEL must leave no trace.
        run.Keys("AC", "7", "*", "sin", "x", ">", "+", "hyp", "cos", "y", ">", "hyp", "-", "2nd", "ln", "x", ">", "2nd", "9", "DEL");
        // 1/4 · √x + ∛y + x² + y³ − 2³, with each ">" leaving the slot that was just filled.
        run.Keys("g(x,y)", "div", "1", ">", "4", ">", "*", "sqrt", "x", ">", "+", "root", "3", ">", "y", ">",
                 "+", "x", "x^2", "+", "y", "x^3", "-", "2", "x^n", "3", ">");
        // log₂8 + |y| − 3! + (1 − π)·e/512. After "12", two steps left put the cursor before the
        // 1, so the 5 makes 512. For y = 1.3, |y| is y.
        run.Keys("h(x,y)", "2nd", "log", "2", ">", "8", ">", "+", "abs", "y", ">", "-", "3", "!", "2nd",
                 "+", "(", "1", "-", "PI", ")", "*", "e", "/", "1", "2", "<", "<", "5");
        run.Keys("=");
        run.Until(() => g.CurrentScreen is GraphScreen && run.Graph('F').Visible && run.Graph('G').Visible && run.Graph('H').Visible);

        double x = 0.7, y = 1.3;
        Assert.Equal(7 * Math.Sin(x) + Math.Cosh(y) - Math.Log(x), At(g.CurrentFunctionF), 9);
        Assert.Equal(Math.Sqrt(x) / 4 + Math.Cbrt(y) + x * x + y * y * y - 8, At(g.CurrentFunctionG), 9);
        Assert.Equal(3 + y - 6 + (1 - Math.PI) * Math.E / 512, At(g.CurrentFunctionH), 9);
        Assert.NotEmpty(run.Graph('G').Current.Triangles);
        Assert.NotEmpty(run.Graph('H').Current.Triangles);
        // a log is measured as tall as it is drawn: its base hangs from half the argument's height down
        var log = new MathParser().Parse("log(1/2,8)").ToTextExpression().GetExpression(0);
        Vector2 bottom = ((Log)log).Left.Measure(), top = ((Log)log).Right.Measure();
        // The second formula shows the layout rule: half the height of the 8, plus a fixed 8, plus
        // the full height of the fraction base.
        Assert.Equal(top.Y / 2 + 8 + bottom.Y, log.Measure().Y);

        var plotted = g.CurrentFunctionF;
        // A lone "+" is refused: the editor stays open, and CANCEL returns to the graph with the
        // same function object still plotted.
        run.Keys("FUNCTION", "AC", "+", "=");
        Assert.IsType<FunctionScreen>(g.CurrentScreen);
        Assert.False(Editor(run).Expression.IsValid());
        run.Keys("CANCEL");
        Assert.IsType<GraphScreen>(g.CurrentScreen);
        Assert.Same(plotted, g.CurrentFunctionF);
    });

    [Fact]
    public void ParametricAndSphericalSurfacesArePlotted() => Play(run =>
    {
        var g = run.Game;
        // x = u, y = v, z = u·v, so the point (1, 2) gives (1, 2, 2).
        run.Keys("FUNCTION", "PARAM.", "u", "y(u,v)", "v", "z(u,v)", "u", "*", "v", "=");
        run.Until(() => g.CurrentScreen is GraphScreen && run.Graph('F').Visible);
        Assert.Equal(FunctionType.Parametric, g.CurrentFunctionF.GetFnType());
        Assert.Equal(new[] { 1f, 2f, 2f }, new[] { g.CurrentFunctionF.X(1, 2), g.CurrentFunctionF.Y(1, 2), g.CurrentFunctionF.Z(1, 2) });
        Assert.Null(g.CurrentFunctionG);
        // The highest value of u·v is 2π·π = 2π² ≈ 19.74.
        Assert.InRange(run.Graph('F').GetMaxZ(), 19.7f, 19.8f);   // u v over [0, 2pi] x [0, pi]

        run.Keys("FUNCTION", "SPHERE", "2");
        // Both "(u,v)" radio buttons are filled in turn, with u in the first and v in the second.
        var slots = All(g.CurrentScreen).OfType<RadioButton>().Where(r => r.Text == "(u,v)").ToArray();
        run.Tap(slots[0]);
        run.Keys("u");
        run.Tap(slots[1]);
        run.Keys("v", "=");
        run.Until(() => g.CurrentScreen is GraphScreen && run.Graph('F').Visible);
        var sphere = g.CurrentFunctionF;
        Assert.Equal(FunctionType.Spherical, sphere.GetFnType());
        // A radius of 2 gives 2 on the x axis at u = 0, v = π/2, and on the y axis at u = v = π/2.
        Assert.Equal(2f, sphere.X(0, MathHelper.PiOver2), 4);
        Assert.Equal(2f, sphere.Y(MathHelper.PiOver2, MathHelper.PiOver2), 4);
        Assert.InRange(run.Graph('F').GetMaxZ(), 1.99f, 2f);
    });

    [Fact]
    public void CalculatorShowsValueTableAndAngleUnits() => Play(run =>
    {
        var screen = run.Screen<FunctionScreen>();
        // a formula last saved from g(x,y): the calculator still types into its one slot, f(x,y)
        run.Keys("FUNCTION", "g(x,y)", "x", "=", "FUNCTION", "CALC", "CANCEL");
        // 14 rather than 20 shows that multiplication binds before addition.
        run.Keys("FUNCTION", "AC", "2", "+", "3", "*", "4", "=");
        Assert.Equal(AppMode.Calculate, screen.Mode);
        run.Until(() => Result(run).Text == "14");
        Ok(run);
        run.Keys("AC", "x", "+", "y", "=");
        var table = Get<DataGrid>(screen, "dataGridResults");
        // 121 = 11 × 11 rows, with x and y running from -5 to 5. The values are filled in after
        // the rows, so the wait also needs a value in the first row.
        run.Until(() => table.Items.Count == 121 && table.Items[0].Cells[2] != null);
        Assert.Equal(new[] { "-5.00", "-5.00", "-10.000" }, table.Items[0].Cells);
        Ok(run);

        // sin 90 is 1 in degrees, sin(90) in radians, and in grads 90/400 of a full turn, which is
        // 0.45π.
        foreach (var (unit, value) in new[] { ("DEG", 1), ("RAD", Math.Sin(90)), ("GRA", Math.Sin(0.45 * Math.PI)) })
        {
            run.Keys(unit, "AC", "sin", "9", "0", ">", "=");
            run.Until(() => Result(run).Text != "");
            Assert.Equal(value, double.Parse(Result(run).Text, System.Globalization.CultureInfo.InvariantCulture), 9);
            Ok(run);
        }

        // a function made from a tree keeps its unit, in copies and when set back
        var sin = new Function(new MathParser().Parse("sin(90)"), AngleMeasurement.Degree);
        // The copy still computes in degrees, and changing the unit later takes effect.
        Assert.Equal(1, sin.Copy().Compute(), 9);
        sin.AngleMeasurement = AngleMeasurement.Radian;
        Assert.Equal(Math.Sin(90), sin.Compute(), 9);
    });

    [Fact]
    public void EditorOptionsReplaceTheFormula() => Play(run =>
    {
        run.Keys("FUNCTION", "OPTIONS");
        Func<double> value = () => At(new Function(Editor(run).Expression.ToString(), AngleMeasurement.Radian));
        // Simplify must change the text of x + x but keep its value, 2 · 0.7 = 1.4.
        run.Keys("AC", "x", "+", "x", "Simplify");
        Assert.NotEqual("x+x", Editor(run).Expression.ToString());
        Assert.Equal(1.4, value(), 9);
        run.Keys("AC", "x", "x^2", "*", "y", "fx(x,y)");
        // The derivative of x²y with respect to x is 2xy = 1.82, and with respect to y it is x² =
        // 0.49.
        Assert.Equal(2 * 0.7 * 1.3, value(), 9);
        run.Keys("AC", "x", "x^2", "*", "y", "fy(x,y)");
        Assert.Equal(0.49, value(), 9);
        run.Keys("=");
        // "=" plots the editor's content, which is the last derivative, x².
        Assert.Equal(0.49, At(run.Game.CurrentFunctionF), 9);
    });

    [Fact]
    public void OpenListsLoadsAndDeletesSavedFunctions() => Play(run =>
    {
        var g = run.Game;
        var screen = run.Screen<GraphScreen>();
        var list = Get<ListBox>(Get<FunctionsView>(screen, "functionsView"), "listBox");
        // RowHeight is read by reflection so that the tap hits the middle of the named row: top +
        // (index + 0.5) × row height.
        float row = (float)typeof(ListBox).GetProperty("RowHeight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(list);
        Action<string> open = name =>
        {
            run.Keys("OPEN");
            // The list is filled in the background, so the wait lasts until it holds every saved
            // function, and the ten frames let the view settle before the tap.
            run.Until(() => list.Items.Count == Settings.Current.Functions.Count);
            run.Frames(10);
            run.Tap(new Vector2(Center(list).X, list.GetAbsoluteTop() + (list.Items.IndexOf(name) + 0.5f) * row));
            Assert.Equal(name, list.SelectedItem);
        };

        open("Sphere");
        run.Keys("LOAD");
        // LOAD closes the list and makes the chosen function the f surface.
        Assert.False(screen.IsOpenViewEnabled);
        Assert.Equal("Sphere", g.CurrentFunctionF.Name);
        run.Until(() => run.Graph('F').Visible);
        Assert.Equal(FunctionType.Spherical, g.CurrentFunctionF.GetFnType());

        open("DNA");
        // DEL removes the function both from the settings and from the list. After CANCEL the
        // loaded Sphere is still current.
        run.Keys("DEL");
        Assert.DoesNotContain(Settings.Current.Functions, f => f.Name == "DNA");
        Assert.DoesNotContain("DNA", list.Items);
        run.Keys("CANCEL");
        Assert.False(screen.IsOpenViewEnabled);
        Assert.Equal("Sphere", g.CurrentFunctionF.Name);
    });

    [Fact]
    public void SaveAddsTheCurrentFunctionUnderTheGivenName() => Play(run =>
    {
        var stdin = Console.In;
        Console.SetIn(new StringReader("My surface\n"));   // the text-entry stand-in reads a line
        try
        {
            run.Keys("SAVE");
            run.Until(() => Settings.Current.Functions.Any(f => f.Name == "My surface"));
        }
        finally
        {
            Console.SetIn(stdin);
        }
        // Saving stores the function on screen, which is still the default surface.
        Assert.Equal("sin(x)+cos(y)", Settings.Current.Functions.Single(f => f.Name == "My surface").GetZFnString());
    });

    [Fact]
    public void PhotoWritesJpegOfTheScreen() => Play(run =>
    {
        string pictures = Path.Combine(GameRun.Root, "sdcard", "Pictures");
        run.Keys("PHOTO");
        // The picture goes into sdcard/Pictures under the run's root folder.
        run.Until(() => Directory.Exists(pictures) && Directory.GetFiles(pictures, "*.jpg").Length == 1);
        using var photo = SKBitmap.Decode(Directory.GetFiles(pictures, "*.jpg").Single());
        Assert.Equal((800, 480), (photo.Width, photo.Height));
        // The photo must match the 800 × 480 screen, and more than 100 distinct pixel values show
        // that it is not blank.
        Assert.True(photo.Pixels.Distinct().Count() > 100);
    });

    [Fact]
    public void OptionsPanelChangesThePlot() => Play(run =>
    {
        var g = run.Game;
        // Giving g a function first is what makes its radio button useful for choosing which
        // surface the sliders change.
        g.CurrentFunctionG = new Function("x*y", AngleMeasurement.Radian);
        run.Keys("OPTIONS");
        run.Frames(10);
        var view = Get<OptionsView>(run.Screen<GraphScreen>(), "optionsView");

        // Colour at 0.8 and wire at 0.2 must set g's alphas to the bars' values. f keeps its
        // defaults of 0.3, 0.7 and no contour.
        run.Tap(Find<RadioButton>(view, r => r.Text == "g(x,y)"));
        Slide(run, BarBy(view, "COLOR"), 0.8f);
        Slide(run, BarBy(view, "WIRE"), 0.2f);
        Slide(run, BarBy(view, "CAPTION"), 0.9f);
        run.Keys("CONTOUR");
        Assert.Equal(BarBy(view, "COLOR").Value, run.Graph('G').SolidAlpha);
        Assert.Equal(BarBy(view, "WIRE").Value, run.Graph('G').WireAlpha);
        Assert.Equal(BarBy(view, "CAPTION").Value, g.CaptionAlpha);
        Assert.InRange(g.SolidAlphaG, 0.6f, 1f);
        Assert.InRange(g.WireAlphaG, 0f, 0.4f);
        Assert.True(g.IsContourEnabledG);
        Assert.Equal(new object[] { 0.3f, 0.7f, false }, new object[] { g.SolidAlphaF, g.WireAlphaF, g.IsContourEnabledF });
        // DEFAULT restores g's alphas and the caption alpha to 0.3, 0.7 and 0.45.
        run.Keys("DEFAULT");
        Assert.Equal(new[] { 0.3f, 0.7f, 0.45f }, new[] { g.SolidAlphaG, g.WireAlphaG, g.CaptionAlpha });

        // Moving the X bar changes RangeX, and both graphs rebuild over [-RangeX, RangeX].
        Slide(run, BarBy(view, "X"), 0.45f);
        run.Until(() => run.Graph('F').Visible);
        Assert.NotEqual(5, Settings.Current.RangeX);
        Assert.Equal(Settings.Current.RangeX, run.Graph('F').GetMaxX());
        Assert.Equal(-Settings.Current.RangeX, run.Graph('G').GetMinX());

        // Auto Z is on at start, so this press turns it off. The graph then uses the fixed range
        // of 10, until the Z bar sets another one.
        run.Keys("AUTO Z-AXIS");
        Assert.False(Settings.Current.AutoRange);
        run.Until(() => run.Graph('F').Visible && run.Graph('F').GetMaxZ() == 10);
        Slide(run, BarBy(view, "Z"), 0.45f);
        run.Until(() => run.Graph('F').Visible && run.Graph('F').GetMaxZ() == Settings.Current.RangeZ);
        Assert.NotEqual(10, Settings.Current.RangeZ);
    });

    [Fact]
    public void InfoPanelReachesStoreAndMail() => Play(run =>
    {
        var stdout = Console.Out;
        var printed = new StringWriter();
        run.Keys("?");
        Assert.True(run.Screen<GraphScreen>().IsInfoViewEnabled);
        run.Frames(10);
        // The store and mail links are written to standard output, so it is captured only around
        // those two keys and always restored.
        Console.SetOut(printed);
        try
        {
            run.Keys("PLAY STORE", "CONTACT");
        }
        finally
        {
            Console.SetOut(stdout);
        }
        Assert.Contains("market://details?id=", printed.ToString());
        Assert.Contains("mailto:", printed.ToString());
    });

    [Fact]
    public void LeavingSavesAndNextStartRestores() => GameThread.Run(() =>
    {
        using (var run = new GameRun())
        {
            var g = run.Game;
            g.CurrentFunctionF = new Function("x*y", AngleMeasurement.Degree);
            g.CurrentFunctionG = new Function("x-y", AngleMeasurement.Degree);
            g.SolidAlphaF = 0.5f;
            g.WireAlphaG = 0.2f;
            g.CaptionAlpha = 0.1f;
            Settings.Current.RangeX = 100;  // the options panel keeps ranges in the settings
            run.Screen<FunctionScreen>().Mode = AppMode.Calculate;
            // The state changed here (two functions in degrees, one alpha each, the caption alpha,
            // the range, the calculator mode, the paused rotation) must all come back in the
            // second run.
            run.Tap(Key(g.CurrentScreen, ">"));
            // the window loses focus: the platform's IsActive turns false
            object platform = typeof(Game).GetField("Platform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(g);
            var active = platform.GetType().GetProperty("IsActive");
            // The platform is set active and then inactive.
            active.SetValue(platform, true);
            active.SetValue(platform, false);
        }

        using (var run = new GameRun(keepSettings: true))
        {
            var g = run.Game;
            Assert.Equal("x*y", g.CurrentFunctionF.GetZFnString());
            Assert.Equal("x-y", g.CurrentFunctionG.GetZFnString());
            Assert.Null(g.CurrentFunctionH);
            Assert.Equal(new[] { 0.5f, 0.2f, 0.1f }, new[] { g.SolidAlphaF, g.WireAlphaG, g.CaptionAlpha });
            Assert.Equal(100f, run.Graph('F').GetMaxX());
            Assert.Equal(AppMode.Calculate, run.Screen<FunctionScreen>().Mode);
            Assert.Equal(AngleMeasurement.Degree, run.Screen<FunctionScreen>().AngleMeasurement);
            // The third slot was never set, so it stays empty after the restore.
            Assert.Equal(RotationState.Paused, g.RotationState);
        }
    });

    [Fact]
    public void ControlsFadeWhenIdleAndReturnOnTouch() => Play(run =>
    {
        var g = run.Game;
        run.Touch(TouchLocationState.Pressed, Empty);       // a touch restarts the idle timer, however long the start took
        run.Touch(TouchLocationState.Released, Empty);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Waits up to 15 seconds for the controls to count as idle. The idle point must come more
        // than 6.5 seconds after the touch.
        run.Until(() => !g.IsUserActive, 15);
        Assert.True(watch.Elapsed.TotalSeconds > 6.5);       // not before 7 s after the touch
        run.Frames(12);
        // Twelve frames later the fade has reached its low value of 0.1.
        Assert.Equal(0.1f, Get<FloatAnimation>(g, "inactiveAnimation").GetCurrentValue(), 3);

        run.Touch(TouchLocationState.Pressed, Empty);
        // A new press makes the user active at once, and after twelve frames the controls are back
        // at full opacity.
        Assert.True(g.IsUserActive);
        run.Touch(TouchLocationState.Released, Empty);
        run.Frames(12);
        Assert.Equal(1f, Get<FloatAnimation>(g, "activeAnimation").GetCurrentValue(), 3);
    });
}
