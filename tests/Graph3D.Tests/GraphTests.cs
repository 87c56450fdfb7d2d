/*
 * Tests the surface mesh builder and the Graph component's background builds. Build calls the
 * static Graph.Build directly, with a z range twice the x and y range and a callback that always
 * returns false. The component tests instead queue requests on a Graph and pump TakeBuild until
 * Loaded fires. Vertices are indexed row * N + column, where columns run over x (or u) and rows
 * over y (or v).
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Graph3D;
using Graph3D.Components;
using Microsoft.Xna.Framework;
using xFunc.Maths.Expressions;
using Xunit;

public class GraphTests
{
    const int N = Graph.Segments + 1;

    /// <summary>
    /// For range 10 the samples cover x and y in [-10, 10] and values in [-20, 20].
    /// </summary>
    static Graph.Mesh Build(string z, float range, bool auto)
    {
        return Graph.Build(new Function(z, AngleMeasurement.Radian), -range, range, -range, range, -2 * range, 2 * range,
                           auto, Color.Blue, Color.Red, () => false);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    // The builds run on workers; the game would take them over in Draw.
    static void Finish(Graph graph, Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
        {
            graph.TakeBuild();
            Thread.Sleep(5);
        }
        Assert.True(done());
    }

    static void Request(Graph graph, Action request)
    {
        // Only Loaded events raised after this request are counted, and the handler is detached
        // afterwards so later requests on the same graph start from zero.
        int loaded = 0;
        EventHandler count = (s, e) => loaded++;
        graph.Loaded += count;
        request();
        Finish(graph, () => loaded > 0);
        graph.Loaded -= count;
    }

    [Fact]
    public void SurfaceIsMappedIntoTheBox()
    {
        // function x -> world x in [-5, 5], function y -> world z in [5, -5], value -> world y in [-10, 10]
        var plane = Build("x+y", 10, false);
        // Vertex 0 is x = y = -10 with value -20, the bottom of the z range, so it maps to world y
        // -10. Vertex N - 1 is x = 10, y = -10 with value 0, which maps to world (5, 0, 5).
        Near(new Vector3(-5, -10, 5), plane.Vertices[0].Position);
        Near(new Vector3(5, 0, 5), plane.Vertices[N - 1].Position);
        Near(new Vector3(5, 10, -5), plane.Vertices[N * N - 1].Position);
        // The lowest vertex takes the first colour and the highest takes the second.
        Assert.Equal(Color.Blue.ToVector3(), plane.Vertices[0].Color);
        Assert.Equal(Color.Red.ToVector3(), plane.Vertices[N * N - 1].Color);

        // spherical over u (phi) in [0, 2pi] and v (theta) in [0, pi]
        var sphere = Graph.Build(Function.Sphere, -5, 5, -5, 5, -10, 10, false, Color.Blue, Color.Red, () => false);
        // Row 0 is the top pole, row N/2 column 0 is on the equator, a quarter of the columns
        // further on is world z -3, and the last vertex is the bottom pole.
        Near(new Vector3(0, 3, 0), sphere.Vertices[0].Position);
        Near(new Vector3(3, 0, 0), sphere.Vertices[N * (N / 2)].Position);
        Near(new Vector3(0, 0, -3), sphere.Vertices[N * (N / 2) + Graph.Segments / 4].Position);
        Near(new Vector3(0, -3, 0), sphere.Vertices[N * N - 1].Position);
    }

    [Fact]
    public void AutoRangeComesFromTheData()
    {
        var graph = new Graph(null, Color.Blue, Color.Red);
        graph.SetFunction(new Function("sin(x)+cos(y)", AngleMeasurement.Radian));
        Request(graph, () => graph.SetRange(-5, 5, -5, 5, -10, 10, true));
        // The highest value, 2, is reached only at isolated points such as x = π/2, y = 0, so the
        // samples stay just inside ±2. The auto range still stretches them over the whole box,
        // [-10, 10].
        Assert.InRange(graph.GetMinZ(), -2f, -1.95f);
        Assert.InRange(graph.GetMaxZ(), 1.95f, 2f);
        Assert.Equal(-10f, graph.Current.Vertices.Min(v => v.Position.Y), 3);
        Assert.Equal(10f, graph.Current.Vertices.Max(v => v.Position.Y), 3);

        // a flat surface gets a range around its value; a fixed range is used as given
        Request(graph, () => graph.SetFunction(new Function("3", AngleMeasurement.Radian)));
        // A constant 3 gets the range 3 ± 1.
        Assert.Equal(2f, graph.GetMinZ());
        Assert.Equal(4f, graph.GetMaxZ());
        Request(graph, () => graph.SetRange(-5, 5, -5, 5, -20, 20, false));
        // With the fixed range [-20, 20] the value 3 maps to 3 / 20 × 10 = 1.5 in world y.
        Near(new Vector3(-5, 1.5f, 5), graph.Current.Vertices[0].Position);
    }

    [Fact]
    public void OverlappingRequestsRaiseOneLoadingAndOneLoaded()
    {
        var graph = new Graph(null, Color.Blue, Color.Red);
        int loading = 0, loaded = 0;
        graph.Loading += (s, e) => loading++;
        graph.Loaded += (s, e) => loaded++;

        graph.SetFunction(Function.Spectacular);
        graph.SetRange(-10, 10, -10, 10, -10, 10, true);
        graph.SetFunction(null);
        // The three calls follow each other without waiting, and only one Loading is raised for
        // all of them.
        Assert.Equal(1, loading);
        Finish(graph, () => loaded > 0);
        // The wait plus one more TakeBuild gives any superseded build the chance to land, which
        // would raise a second Loaded.
        Thread.Sleep(300);
        graph.TakeBuild();
        // the last request (no function) wins and no stale build lands later
        Assert.Equal(1, loaded);
        Assert.Null(graph.Current.Vertices);

        graph.SetFunction(Function.SinXPlusCosY);
        Assert.Equal(2, loading);
        Finish(graph, () => loaded == 2);
        Assert.NotNull(graph.Current.Vertices);
    }

    [Fact]
    public void NonFiniteSamplesAreDropped()
    {
        // 1/x is infinite on the sample column x = 0: the four triangles of each row that touch it go
        var mesh = Build("1/x", 5, true);
        // There are 2 × Segments² triangles in all. The sample column x = 0 borders one cell on
        // each side in every row, and those two cells hold 4 triangles, so 4 × Segments triangles
        // are removed.
        Assert.Equal(2 * Graph.Segments * Graph.Segments - 4 * Graph.Segments, mesh.Triangles.Length / 3);
        Assert.True(float.IsFinite(mesh.MinZ) && float.IsFinite(mesh.MaxZ));
        var used = mesh.Triangles.Concat(mesh.Lines).Select(i => mesh.Vertices[i]).Concat(mesh.Contour);
        Assert.All(used, v => Assert.True(float.IsFinite(v.Position.Length()) && float.IsFinite(v.Normal.Length())));
        // i % N is the column, so no line may use the x = 0 column.
        Assert.DoesNotContain(mesh.Lines, i => i % N == Graph.Segments / 2);
    }
}
