/*
 * Tests the track bar, list box and data grid by driving them with OnTouchDown, OnTouchMove and
 * OnTouchUp calls, plus Update for the grid, and counting their events through handlers. The list
 * box and grid items are filled on a worker task, and the tests check that rows only become
 * visible after Refresh. The font is a SpriteFont with line spacing 24, and all row arithmetic
 * below rests on its 40-pixel rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using WPFLight.Components;
using Xunit;

// Track bar, list box and data grid logic; no GraphicsDevice is needed (null Game, a font without texture).
public class WPFLightListTests
{
    // Line spacing 24: rows are 24 + 2 x 8 padding = 40 high at FontScale 1.
    static readonly SpriteFont Font = new SpriteFont(null, new List<Microsoft.Xna.Framework.Rectangle>(),
        new List<Microsoft.Xna.Framework.Rectangle>(), new List<char>(), 24, 0, new List<Vector3>(), null);

    /// <summary>
    /// Every phase uses touch id 1 and the Pressed state, so the On* method that is called decides
    /// the phase, not the state.
    /// </summary>
    static TouchLocation Touch(float x, float y) => new TouchLocation(1, TouchLocationState.Pressed, new Vector2(x, y));

    [Fact]
    public void TrackBarRaisesValueChangedOnlyOnChangeAndClampsTouches()
    {
        var panel = new WPFLight.Components.Rectangle(null, null);
        // The bar spans x 60..200, so the thumb centre can travel from 70 to 190, a range of 120.
        var bar = new TrackBar(null, panel, Font) { MaxValue = 1, Width = 140, Height = 40, Left = 60, Top = 15 };
        panel.Children.Add(bar);
        int changes = 0, ups = 0;
        bar.ValueChanged += delegate { changes++; };
        bar.TouchUp += delegate { ups++; };

        // This counts 0 → 0.5 as one change; repeating 0.5 adds none; 7 clamps to 1 for a second
        // change; the final 1 adds none, giving 2.
        bar.Value = 0.5f;
        bar.Value = 0.5f;
        bar.Value = 7;                                   // clamped to 1
        bar.Value = 1;
        Assert.Equal((2, 1f), (changes, bar.Value));

        panel.OnTouchDown(Touch(60 + 10 + 60, 30));      // thumb centre 10 from each end: (130 - 70) / 120
        Assert.Equal((3, 0.5f), (changes, bar.Value));
        // Moves to x 20 and then x 900 clamp to 0 and 1, changes four and five; the release raises
        // TouchUp once.
        panel.OnTouchMove(Touch(20, 300));               // dragged off the bar: still follows, clamped
        Assert.Equal(0f, bar.Value);
        panel.OnTouchMove(Touch(900, 300));
        panel.OnTouchUp(Touch(900, 300));
        Assert.Equal((5, 1f, 1), (changes, bar.Value, ups));

        panel.OnTouchMove(Touch(130, 30));               // no finger down on the bar: no change, no TouchUp
        panel.OnTouchUp(Touch(130, 30));
        bar.Enabled = false;
        panel.OnTouchDown(Touch(130, 30));
        // The disabled bar ignored the touch down, so the value stays at 1.
        Assert.Equal((5, 1f, 1), (changes, bar.Value, ups));
    }

    [Fact]
    public async Task ListBoxShowsRefreshedItemsSelectsByTapAndScrollsByDrag()
    {
        var list = new ListBox(null, null, Font) { Width = 200, Height = 100, Left = 0, Top = 0 };
        int selections = 0;
        list.SelectionChanged += (s, e) => selections++;
        // Adding items alone does not change what the list shows, which the first tap checks.
        await Task.Run(() => list.Items.AddRange(Enumerable.Range(0, 10).Select(i => "item" + i)));

        Tap(list, 50);                                   // not refreshed yet: nothing to select
        Assert.Null(list.SelectedItem);
        await Task.Run(list.Refresh);
        // At y 50, 50 / 40 selects row 1. The tap at 45 hits the same row, and the count stays at
        // 1, so reselecting the current item raises no event; clearing to null does raise one.
        Tap(list, 50);
        Tap(list, 45);
        Assert.Equal(("item1", 1), (list.SelectedItem, selections));
        list.SelectedItem = null;
        Assert.Equal(2, selections);

        // Dragging up by 80 scrolls by 80, and the release after the drag selects nothing.
        list.OnTouchDown(Touch(10, 90));
        list.OnTouchMove(Touch(10, 10));
        list.OnTouchUp(Touch(10, 10));                   // a drag is not a tap
        Assert.Equal((80f, null), (list.VerticalOffset, list.SelectedItem));
        list.OnTouchDown(Touch(10, 90));
        list.OnTouchMove(Touch(10, -900));
        // ResetTouchStates ends the drag without a release; the offset is clamped at the content
        // height minus the view height.
        list.ResetTouchStates();
        Assert.Equal(300f, list.VerticalOffset);         // 10 rows x 40 - 100
        // (300 + 5) / 40 = 7.6 selects row 7.
        Tap(list, 5);
        Assert.Equal("item7", list.SelectedItem);
    }

    /// <summary>
    /// Press and release at the same point, x 10, which the list counts as a tap.
    /// </summary>
    static void Tap(Control control, float y)
    {
        control.OnTouchDown(Touch(10, y));
        control.OnTouchUp(Touch(10, y));
    }

    [Fact]
    public async Task DataGridLoadsEachRowInViewOnceAndScrollsByDrag()
    {
        // Of the 200-pixel height, 40 goes to the header, leaving 160 for four 40-pixel rows.
        var grid = new DataGrid(null, null, Font) { Width = 300, Height = 200, Left = 0, Top = 0 };   // header + 4 rows
        grid.Columns.Add(new ColumnHeader("X", GridLength.Star));
        var loaded = new List<double>();
        // The handler records each load and fills the cell, so both the number of loads and the
        // filled cell can be checked.
        grid.LoadItem += (s, e) => { loaded.Add(e.Item.X); e.Item.Cells[0] = "x"; };
        await Task.Run(() =>
        {
            grid.Items.Clear();
            grid.Items.AddRange(Enumerable.Range(0, 100).Select(i => new DataGridItem(new string[1]) { X = i }));
            grid.Refresh();
        });

        // The second Update loads nothing new, so each row in view is loaded only once.
        grid.Update(new GameTime());
        grid.Update(new GameTime());
        Assert.Equal(new double[] { 0, 1, 2, 3 }, loaded);
        Assert.Equal("x", grid.Items[3].Cells[0]);

        grid.OnTouchDown(Touch(10, 150));
        // Rows 2..6 cover offset 100 to 260, since 100 / 40 = 2.5 and 260 / 40 = 6.5; only 4, 5
        // and 6 are new.
        grid.OnTouchMove(Touch(10, 50));                 // offset 100: rows 2..6 in view
        grid.Update(new GameTime());
        // The maximum offset is 100 × 40 − 160 = 3840, which shows rows 96..99.
        grid.OnTouchMove(Touch(10, -9000));              // clamped to the last rows
        grid.Update(new GameTime());
        Assert.Equal(new double[] { 0, 1, 2, 3, 4, 5, 6, 96, 97, 98, 99 }, loaded);

        // A hidden grid neither scrolls nor loads, so the count stays at 11.
        grid.Visible = false;
        grid.OnTouchMove(Touch(10, 150));
        grid.Update(new GameTime());
        Assert.Equal(11, loaded.Count);
    }
}
