/*
 * Tests the layout of Grid, StackPanel and aligned rectangles, touch routing and clicks, radio
 * groups, style triggers, float animations and screen unprojection, all on controls built with a
 * null Game. A control with no parent is laid out in the 800 × 480 design area, and every expected
 * box below is traced from that size. The screen test changes the shared ScreenHelper resolution
 * and sets it back to 800 × 480 in finally, because the other tests assume that size. The last
 * class draws into an 800 × 480 render target on a real GraphicsDevice and reads back pixels.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using WPFLight;
using WPFLight.Animations;
using WPFLight.Components;
using WPFLight.Styles;
using Xunit;
using Rect = WPFLight.Components.Rectangle;

// Layout, touch, styles and animations need no GraphicsDevice: the controls are built with a null Game.
public class WPFLightTests
{
    /// <summary>
    /// Returns absolute left, absolute top, actual width and actual height as one tuple, so a
    /// single assert checks the whole box.
    /// </summary>
    static (float, float, float, float) Box(Control c) => (c.GetAbsoluteLeft(), c.GetAbsoluteTop(), c.ActualWidth, c.ActualHeight);

    static TouchLocation Touch(float x, float y) => new TouchLocation(1, TouchLocationState.Pressed, new Vector2(x, y));

    /// <summary>
    /// The first value is the total game time and the second the elapsed time of the frame.
    /// </summary>
    static GameTime Time(double seconds, double elapsed = 0) =>
        new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(elapsed));

    [Fact]
    public void GridSizesPixelAutoStarCellsWithMarginsAndSpans()
    {
        var grid = new Grid(null, null) { Margin = new Thickness(0, 0, 0, 80) };   // 800 x 400
        foreach (var w in new[] { new GridLength(100, GridUnitType.Pixel), GridLength.Star, new GridLength(2, GridUnitType.Star) })
            grid.ColumnDefinitions.Add(new ColumnDefinition(w));
        // The auto column takes its width from its content, here 50 plus a margin of 5 on each
        // side, which is 60.
        grid.ColumnDefinitions.Add(ColumnDefinition.Auto);
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(10, GridUnitType.Absolute)));
        grid.RowDefinitions.Add(new RowDefinition(new GridLength(60, GridUnitType.Pixel)));
        grid.RowDefinitions.Add(RowDefinition.Star);
        grid.RowDefinitions.Add(RowDefinition.Star);

        // Column 3 starts at 100 + 210 + 420 = 730, and the margin adds 5 to reach 735. The row is
        // 60 high, so 60 − 2 × 5 gives a height of 50.
        var auto = new Rect(null, grid) { Width = 50, Margin = new Thickness(5) };
        grid.Children.Add(auto);
        Grid.SetColumn(grid, auto, 3);                      // set after Add: auto column = 50 + 10
        // This spans columns 1..2 (100 + 10 = 110, 630 − 20 = 610) and rows 1..2 (top 60, height
        // 340).
        var span = new Rect(null, grid) { Margin = new Thickness(10, 0, 10, 0) };
        Grid.SetColumn(grid, span, 1);
        Grid.SetColumnSpan(grid, span, 2);
        Grid.SetRow(grid, span, 1);
        Grid.SetRowSpan(grid, span, 2);
        grid.Children.Add(span);
        var inner = new Rect(null, span) { Width = 20, Height = 10, HorizontalAlignment = HorizontalAlignment.Left };

        // stars share 800 - 100 - 60 - 10 = 630 as 210 | 420; rows 60 | 170 | 170
        Assert.Equal((110f, 60f, 610f, 340f), Box(span));
        Assert.Equal((735f, 5f, 50f, 50f), Box(auto));
        Assert.Equal((110f, 60f, 20f, 10f), Box(inner));    // stretched with a set height: at the top of its slot

        Grid.SetRowSpan(grid, span, 1);
        // Changing a span does not relayout by itself; after Invalidate the span covers one
        // 170-pixel row.
        span.Invalidate();
        Assert.Equal(170f, span.ActualHeight);

        var plain = new Grid(null, null) { Width = 300, Height = 200 };   // no definitions: one star cell
        // A negative margin pushes the child 10 to the left and widens it to 310.
        var child = new Rect(null, plain) { Margin = new Thickness(-10, 0, 0, 0) };
        Assert.Equal((-10f, 0f, 310f, 200f), Box(child));
    }

    [Fact]
    public void StackPanelStacksChildrenWithTheirMargins()
    {
        var vertical = new StackPanel(null, null) { Width = 200 };
        // Each row has a margin of 5, so it takes height + 10. The first row ends at 80, the
        // second starts at 85 and is 190 wide, and the third starts at 85 + 30 + 10 = 125.
        var row = new Func<float, Rect>(h => { var r = new Rect(null, vertical) { Height = h, Margin = new Thickness(5) }; vertical.Children.Add(r); return r; });
        row(70);
        var second = row(30);
        var third = row(70);
        Assert.Equal((5f, 85f, 190f, 30f), Box(second));
        Assert.Equal(125f, third.GetAbsoluteTop());

        var horizontal = new StackPanel(null, null) { Orientation = Orientation.Horizontal, Width = 615, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12) };
        foreach (var w in new[] { 115f, 145f })
            horizontal.Children.Add(new Rect(null, horizontal) { Width = w, Margin = new Thickness(5) });
        // The panel is right aligned, so its left is 800 − 12 − 615 = 173. The first child takes
        // 115 + 10 = 125, and child 1 starts 5 in from there. Its height is 480 − 24 − 10 = 446.
        Assert.Equal((173f + 125f + 5f, 17f, 145f, 446f), Box((Control)horizontal.Children[1]));
        horizontal.Width = float.NaN;                        // centred without a width: as wide as its children
        horizontal.HorizontalAlignment = HorizontalAlignment.Center;
        // The children total 125 + 155 = 280, and (800 − 24 − 280) / 2 + 12 = 260.
        Assert.Equal((260f + 125f + 5f, 17f, 145f, 446f), Box((Control)horizontal.Children[1]));
    }

    [Fact]
    public void AlignmentMarginAndLeftTopPlaceTheControl()
    {
        var parent = new Rect(null, null) { Width = 400, Height = 300, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
        var right = new Rect(null, parent) { Width = 100, Height = 50, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(1, 2, 10, 20) };
        // Right-aligned: 400 − 10 − 100 = 290; bottom-aligned: 300 − 20 − 50 = 230.
        Assert.Equal((290f, 230f, 100f, 50f), Box(right));
        var center = new Rect(null, parent) { Width = 100, Height = 50, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(20, 0, 0, 0) };
        // The left margin shifts the centring: (400 − 20 − 100) / 2 + 20 = 160.
        Assert.Equal((160f, 125f, 100f, 50f), Box(center));
        var fill = new Rect(null, parent) { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(10, 20, 30, 40) };
        // Without a width, Center stretches the control: its width is 400 − 40 = 360 and its
        // height 300 − 60 = 240.
        Assert.Equal((10f, 20f, 360f, 240f), Box(fill));

        right.Left = -35;                       // Left replaces alignment and margin on its axis
        fill.Top = 100;
        Assert.Equal((-35f, 230f), (right.GetAbsoluteLeft(), right.GetAbsoluteTop()));
        // Top 100 replaces the top margin and the bottom margin, so the height runs to the
        // parent's bottom: 300 − 100.
        Assert.Equal((100f, 200f), (fill.GetAbsoluteTop(), fill.ActualHeight));
        // The left and top edges count as hits, but x 370 = 10 + 360 is already outside.
        Assert.True(fill.HitTest(new Vector2(10, 100)) && !fill.HitTest(new Vector2(370, 150)));
    }

    [Fact]
    public void TouchReachesHitChildrenAndClickNeedsPressAndReleaseOnTheSameButton()
    {
        var root = new Rect(null, null);
        var a = new Button(null, root, null) { Width = 100, Height = 50, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
        var b = new Button(null, root, null) { Width = 100, Height = 50, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        // It covers the whole root but has Alpha 0, and the asserts show it never gets a click.
        var hidden = new Button(null, root, null) { Alpha = 0 };
        root.Children.Add(a);
        root.Children.Add(b);
        root.Children.Add(hidden);
        int clicksA = 0, clicksB = 0, clicksHidden = 0;
        a.Click += (s, e) => clicksA++;
        b.Click += (s, e) => clicksB++;
        hidden.Click += (s, e) => clicksHidden++;

        // Button b lies at x 700..800, so the release at 750 is over b even though the press was
        // on a.
        root.OnTouchDown(Touch(10, 10));
        root.OnTouchUp(Touch(750, 10));         // released over b, pressed on a
        Assert.Equal((0, 0), (clicksA, clicksB));
        root.OnTouchDown(Touch(10, 10));
        // A small move within the same button still counts as a click.
        root.OnTouchMove(Touch(20, 20));
        root.OnTouchUp(Touch(20, 20));
        Assert.Equal((1, 0, 0), (clicksA, clicksB, clicksHidden));
        root.OnTouchDown(Touch(10, 10));
        // ResetTouchStates between the press and the release cancels that click.
        root.ResetTouchStates();
        root.OnTouchUp(Touch(10, 10));
        a.Enabled = false;
        root.OnTouchDown(Touch(10, 10));
        root.OnTouchUp(Touch(10, 10));
        Assert.Equal(1, clicksA);

        a.Enabled = true;
        a.HasInterval = true;                   // held: repeats after 0.5 s, every 0.1 s, no click on release
        root.OnTouchDown(Touch(10, 10));
        // Elapsed time grows by 0.1 per update and reaches 0.5 at the fifth, so the fifth to
        // seventh updates give the three asserted repeats.
        for (int i = 1; i <= 7; i++)
            root.Update(Time(i * 0.1, 0.1));
        root.OnTouchUp(Touch(10, 10));
        Assert.Equal(1 + 3, clicksA);
    }

    [Fact]
    public void RadioGroupsExcludeEachOtherAndEventsFollowRealChanges()
    {
        // A radio group is named only by this string, so these radios share it with nothing else.
        var group = "WPFLightTests.Group";
        var r = new RadioButton[3];
        var events = new int[3];
        for (int i = 0; i < 3; i++)
        {
            int j = i;
            r[i] = new RadioButton(null, null, null) { GroupName = i < 2 ? group : null };
            r[i].CheckedChanged += (s, e) => events[j]++;
        }
        r[0].IsChecked = true;
        r[2].IsChecked = true;                  // no group: independent
        r[1].IsChecked = true;
        Assert.Equal((false, true, true), (r[0].IsChecked, r[1].IsChecked, r[2].IsChecked));
        r[1].IsChecked = true;
        // Radio 0 was checked and then unchecked by radio 1, giving 2 events. Setting radio 1
        // again raised none, so only real changes count.
        Assert.Equal(new[] { 2, 1, 1 }, events);

        r[1].OnTouchDown(Touch(1, 1));          // a tap on a checked radio keeps it
        r[1].OnTouchUp(Touch(1, 1));
        Assert.True(r[1].IsChecked);
        r[1].Uncheckable = true;                // unless Uncheckable
        r[1].OnTouchDown(Touch(1, 1));
        r[1].OnTouchUp(Touch(1, 1));
        Assert.Equal((false, 2), (r[1].IsChecked, events[1]));

        var check = new CheckButton(null, null, null);
        int changes = 0, clicks = 0;
        check.CheckedChanged += (s, e) => changes++;
        check.Click += (s, e) => clicks++;
        // A tap toggles the check button and raises both Click and CheckedChanged. Setting the
        // value it already has then raises nothing.
        check.OnTouchDown(Touch(1, 1));
        check.OnTouchUp(Touch(1, 1));
        check.IsChecked = true;
        Assert.Equal((true, 1, 1), (check.IsChecked, changes, clicks));
    }

    [Fact]
    public void StylesFillUnsetPropertiesAndTriggersApplyWhileChecked()
    {
        var parent = new Style();
        parent["Margin"] = new Thickness(2);
        parent["FontScale"] = 0.36f;
        parent["Background"] = Color.Gray;
        var checkedTrigger = new Trigger("IsChecked", true);
        checkedTrigger["Background"] = Color.Green;
        checkedTrigger["BorderThickness"] = new Thickness(0, 0, 5, 0);
        parent.Triggers.Add(checkedTrigger);
        // The child inherits the parent's values. Its trigger is a separate object for the same
        // condition, so setting Red on it leaves the parent's Green.
        var child = new Style(parent);
        child.GetTrigger("IsChecked", true)["Background"] = Color.Red;
        child["IsChecked", true]["Foreground"] = Color.Black;
        Assert.Same(child.GetTrigger("IsChecked", true), child["IsChecked", true]);
        Assert.Equal(Color.Green, parent["IsChecked", true]["Background"]);
        Assert.Null(parent["IsChecked", true]["Foreground"]);

        // The explicitly set Margin wins over the style, while FontScale and Background come from
        // the style.
        var button = new CheckButton(null, null, null) { Margin = new Thickness(218, 3, 3, 3), BorderThickness = new Thickness(), Style = child };
        Assert.Equal((218f, 0.36f, Color.Gray), (button.Margin.Left, button.FontScale, button.Background));
        button.IsChecked = true;
        // Triggers override even locally set values: BorderThickness was set to zero but becomes 5
        // while checked. The parent's trigger still contributes where the child's trigger has no
        // value.
        Assert.Equal((Color.Red, Color.Black, 5f), (button.Background, button.Foreground, button.BorderThickness.Right));
        button.IsChecked = false;
        // When the trigger no longer applies, the style, default and set values come back: Gray,
        // White and 0.
        Assert.Equal((Color.Gray, Color.White, 0f), (button.Background, button.Foreground, button.BorderThickness.Right));
    }

    [Fact]
    public void FloatAnimationRunsLinearlyThenHoldsTo()
    {
        var animation = new FloatAnimation(null, 0, 1, TimeSpan.FromSeconds(2));
        animation.Update(Time(5));
        // Before Begin, the animation reports From, and Update does nothing.
        Assert.Equal(0f, animation.GetCurrentValue());      // idle before Begin
        animation.From = 10;
        animation.To = 20;
        animation.Begin();
        // Begin makes the animation active, so Storyboard.UpdateActive updates it; the first
        // update records 100 as the start.
        Storyboard.UpdateActive(Time(100));                 // start taken at the first update
        Assert.Equal(10f, animation.GetCurrentValue());
        Storyboard.UpdateActive(Time(101));
        animation.Update(Time(101));                        // a second update in the same frame changes nothing
        // One second of a two-second run: 10 + 0.5 × 10 = 15.
        Assert.Equal(15f, animation.GetCurrentValue(), 3);
        Storyboard.UpdateActive(Time(102.5));
        Storyboard.UpdateActive(Time(104));
        // Past the duration, the value stays at To.
        Assert.Equal(20f, animation.GetCurrentValue());
        animation.From = animation.GetCurrentValue();       // reversal restarts from the current value
        animation.To = 0;
        animation.Begin();
        animation.Update(Time(110));
        animation.Update(Time(111.5));
        // Calling Update directly also runs it, starting at 110; after 1.5 of 2 seconds the value
        // is 20 − 0.75 × 20 = 5.
        Assert.Equal(5f, animation.GetCurrentValue(), 3);
    }

    [Fact]
    public void UnprojectMapsScreenPixelsToDesignUnits()
    {
        ScreenHelper.SetScreenResolution(1600, 720);
        try
        {
            var touch = ScreenHelper.Unproject(new TouchLocation(7, TouchLocationState.Moved, new Vector2(400, 360)));
            // The scale is 1600 / 800 = 2 across and 720 / 480 = 1.5 down, so 400 → 200 and 360 →
            // 240; the id and state are kept.
            Assert.Equal((7, TouchLocationState.Moved, new Vector2(200, 240)), (touch.Id, touch.State, touch.Position));
            Assert.Equal(new Vector2(1600, 720), Vector2.Transform(new Vector2(800, 480), ScreenHelper.GetScreenTransform()));
        }
        finally
        {
            ScreenHelper.SetScreenResolution(800, 480);
        }
    }
}

// Needs a GraphicsDevice: run under xvfb-run, on the game thread.
public class WPFLightDrawTests
{
    [Fact]
    public void DrawFillsWithAlphaSkipsHiddenAndClipsWithScissorTest() => GameThread.Run(() =>
    {
        using var game = new Game();
        // The manager is attached to the game, and RunOneFrame gives it a GraphicsDevice before
        // drawing.
        new Microsoft.Xna.Framework.GraphicsDeviceManager(game);
        game.RunOneFrame();
        var device = game.GraphicsDevice;
        var target = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(device, 800, 480);
        var batch = new Microsoft.Xna.Framework.Graphics.SpriteBatch(device);

        // Blue at alpha 0.5 over the black clear gives a blue channel near 127; the asserted range
        // allows for rounding.
        var root = new Rect(game, null) { Background = Color.Blue, Alpha = 0.5f, Width = 100, Height = 100, Left = 0, Top = 0 };
        var clipper = new Rect(game, null) { ScissorTest = true, Left = 200, Top = 0, Width = 100, Height = 100 };
        // The child is 300 wide, but the clipper's scissor keeps only x 200..300.
        var overflow = new Rect(game, clipper) { Background = Color.Lime, Width = 300, Left = 0 };
        clipper.Children.Add(overflow);
        var hiddenParent = new Rect(game, null) { Visible = false, Left = 400, Top = 0, Width = 100, Height = 100 };
        // The orphan is drawn directly but its parent is hidden, so it leaves the target black.
        var orphan = new Rect(game, hiddenParent) { Background = Color.Red };
        var transparent = new Rect(game, null) { Background = Color.Red, Alpha = 0, Left = 600, Top = 0, Width = 100, Height = 100 };

        device.SetRenderTarget(target);
        device.Clear(Color.Black);
        foreach (var control in new[] { root, clipper, orphan, transparent })
            control.Draw(new GameTime(), batch, 1, Matrix.Identity);
        device.SetRenderTarget(null);
        var pixels = new Color[800 * 480];
        target.GetData(pixels);

        Color At(int x, int y) => pixels[y * 800 + x];
        Assert.InRange(At(50, 50).B, 120, 135);            // blue at alpha 0.5 over black
        Assert.Equal(Color.Lime, At(250, 50));
        Assert.Equal(Color.Black, At(350, 50));            // the part of the child outside its ScissorTest parent
        Assert.Equal(Color.Black, At(450, 50));
        Assert.Equal(Color.Black, At(650, 50));
    });
}
