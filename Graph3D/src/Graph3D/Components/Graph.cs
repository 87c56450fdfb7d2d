using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Graph3D.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

[assembly: InternalsVisibleTo("Graph3D.Tests")]

namespace Graph3D.Components
{
    /// <summary>
    /// The surface of one function in the grid box: function x goes to world x in [-5, 5], function
    /// y to world z in [5, -5] and the value z to world y in [-10, 10]. The surface is sampled off
    /// the game thread; Loading is raised when a build is asked for and Loaded once the newest
    /// build is taken over in Draw, so requests that overlap are merged into one Loading/Loaded.
    /// </summary>
    public class Graph : DrawableGameComponent
    {
        internal const int Segments = 60;   // samples per side: Segments + 1
        const int WireStep = 3;             // a wire line on every third sample row and column
        const int ContourLevels = 10;

        internal sealed class Mesh
        {
            public int Id;
            public float MinZ, MaxZ;
            public VertexPositionNormalColor[] Vertices;
            public short[] Triangles, Lines;
            public VertexPositionNormalColor[] Contour;
        }

        readonly Color color1, color2;
        readonly object sync = new object();
        float minX = -5, maxX = 5, minY = -5, maxY = 5, minZ = -10, maxZ = 10;
        bool auto;
        Function function;
        int request;
        bool loading;
        Mesh completed, mesh;
        BasicEffect effect;
        VertexBuffer vertexBuffer, contourBuffer;
        IndexBuffer triangleBuffer, lineBuffer;

        public event EventHandler Loading;
        public event EventHandler Loaded;

        public float SolidAlpha { get; set; } = Settings.DEFAULT_SOLID_ALPHA;
        public float WireAlpha { get; set; } = Settings.DEFAULT_WIRE_ALPHA;
        public bool IsContourEnabled { get; set; }

        /// <summary>
        /// color1 is the colour of the lowest value, color2 that of the highest.
        /// </summary>
        public Graph(Game game, Color color1, Color color2)
            : base(game)
        {
            this.color1 = color1;
            this.color2 = color2;
        }

        internal Mesh Current { get { return mesh; } }

        public float GetMinX() { return minX; }
        public float GetMaxX() { return maxX; }
        public float GetMinY() { return minY; }
        public float GetMaxY() { return maxY; }
        public float GetMinZ() { return minZ; }
        public float GetMaxZ() { return maxZ; }

        /// <summary>
        /// Null clears the surface. The graph keeps its range and auto flag.
        /// </summary>
        public void SetFunction(Function function)
        {
            this.function = function;
            Rebuild();
        }

        /// <summary>
        /// With auto the Z range is taken from the data and minZ/maxZ are ignored.
        /// </summary>
        public void SetRange(float minX, float maxX, float minY, float maxY, float minZ, float maxZ, bool auto)
        {
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
            this.minZ = minZ;
            this.maxZ = maxZ;
            this.auto = auto;
            Rebuild();
        }

        void Rebuild()
        {
            int id = Interlocked.Increment(ref request);
            if (!loading)
            {
                loading = true;
                Loading?.Invoke(this, EventArgs.Empty);
            }

            // Each build evaluates its own copy: Function keeps u and v in shared fields, and
            // copying on this thread keeps the parser away from the workers.
            Function fn = null;
            try { fn = function?.Copy(); } catch { }
            float x0 = minX, x1 = maxX, y0 = minY, y1 = maxY, z0 = minZ, z1 = maxZ;
            bool autoRange = auto;
            Task.Run(() =>
            {
                Mesh m;
                try { m = Build(fn, x0, x1, y0, y1, z0, z1, autoRange, color1, color2, () => id != Volatile.Read(ref request)); }
                catch { m = new Mesh { MinZ = z0, MaxZ = z1 }; }
                if (m == null)
                    return;
                m.Id = id;
                lock (sync)
                {
                    if (completed == null || completed.Id < id)
                        completed = m;
                }
            });
        }

        /// <summary>
        /// Takes over the newest finished build and raises Loaded. Runs on the game thread.
        /// </summary>
        internal void TakeBuild()
        {
            Mesh m;
            lock (sync)
            {
                m = completed;
                completed = null;
            }
            if (m == null || m.Id != request)
                return;
            mesh = m;
            minZ = m.MinZ;
            maxZ = m.MaxZ;
            Reset();
            loading = false;
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Samples fn and builds the CPU mesh; null when stale() turns true on the way.
        /// </summary>
        internal static Mesh Build(Function fn, float minX, float maxX, float minY, float maxY, float minZ, float maxZ,
                                   bool auto, Color color1, Color color2, Func<bool> stale)
        {
            var mesh = new Mesh { MinZ = minZ, MaxZ = maxZ };
            if (fn == null)
                return mesh;

            // Cartesian: z = f(x, y) over the X and Y ranges; otherwise x, y, z of (u, v) with
            // u in [0, 2pi] and v in [0, pi].
            const int n = Segments + 1;
            bool cartesian = fn.GetFnType() == FunctionType.Cartesian;
            FnDelegate fx = cartesian ? (u, v) => u : fn.X;
            FnDelegate fy = cartesian ? (u, v) => v : fn.Y;
            FnDelegate fz = fn.Z;
            float u0 = cartesian ? minX : 0, u1 = cartesian ? maxX : MathHelper.TwoPi;
            float v0 = cartesian ? minY : 0, v1 = cartesian ? maxY : MathHelper.Pi;
            var p = new Vector3[n * n];
            var ok = new bool[n * n];
            float lo = float.MaxValue, hi = float.MinValue;
            for (int j = 0; j < n; j++)
            {
                if (stale())
                    return null;
                float v = v0 + (v1 - v0) * j / Segments;
                for (int i = 0; i < n; i++)
                {
                    float u = u0 + (u1 - u0) * i / Segments;
                    Vector3 s;
                    try { s = new Vector3(fx(u, v), fy(u, v), fz(u, v)); }
                    catch { s = new Vector3(float.NaN); }
                    int k = j * n + i;
                    p[k] = s;
                    ok[k] = float.IsFinite(s.X) && float.IsFinite(s.Y) && float.IsFinite(s.Z);
                    if (ok[k])
                    {
                        lo = Math.Min(lo, s.Z);
                        hi = Math.Max(hi, s.Z);
                    }
                }
            }
            if (auto && lo <= hi)
            {
                if (lo == hi)
                {
                    lo -= 1;
                    hi += 1;
                }
                mesh.MinZ = minZ = lo;
                mesh.MaxZ = maxZ = hi;
            }

            // Into the box; samples outside it are dropped like non-finite ones.
            var vertices = new VertexPositionNormalColor[n * n];
            for (int k = 0; k < p.Length; k++)
            {
                var w = new Vector3(Helper.MapRange(p[k].X, minX, maxX, -5, 5),
                                    Helper.MapRange(p[k].Z, minZ, maxZ, -10, 10),
                                    Helper.MapRange(p[k].Y, minY, maxY, 5, -5));
                ok[k] = ok[k] && Math.Abs(w.X) <= 5.001f && Math.Abs(w.Y) <= 10.001f && Math.Abs(w.Z) <= 5.001f;
                if (ok[k])
                    vertices[k] = new VertexPositionNormalColor(w, Vector3.Zero, Ramp(color1, color2, w.Y));
            }

            var triangles = new List<short>();
            var lines = new List<short>();
            var contour = new List<VertexPositionNormalColor>();
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    int a = j * n + i, b = a + 1, c = a + n, d = c + 1;
                    if (i < Segments && j % WireStep == 0 && ok[a] && ok[b])
                        lines.AddRange(new[] { (short)a, (short)b });
                    if (j < Segments && i % WireStep == 0 && ok[a] && ok[c])
                        lines.AddRange(new[] { (short)a, (short)c });
                    if (i < Segments && j < Segments)
                    {
                        AddTriangle(vertices, ok, triangles, contour, color1, color2, a, b, c);
                        AddTriangle(vertices, ok, triangles, contour, color1, color2, b, d, c);
                    }
                }
            }
            for (int k = 0; k < vertices.Length; k++)
            {
                if (vertices[k].Normal != Vector3.Zero)
                    vertices[k].Normal.Normalize();
            }

            mesh.Vertices = vertices;
            mesh.Triangles = triangles.ToArray();
            mesh.Lines = lines.ToArray();
            mesh.Contour = contour.ToArray();
            return mesh;
        }

        /// <summary>
        /// Adds the triangle when all three samples are kept, adds its face normal to theirs, and
        /// adds its pieces of the contour lines, laid on the floor of the box at y = -10.
        /// </summary>
        static void AddTriangle(VertexPositionNormalColor[] vertices, bool[] ok, List<short> triangles,
                                List<VertexPositionNormalColor> contour, Color color1, Color color2, int a, int b, int c)
        {
            if (!ok[a] || !ok[b] || !ok[c])
                return;
            triangles.AddRange(new[] { (short)a, (short)b, (short)c });
            Vector3 pa = vertices[a].Position, pb = vertices[b].Position, pc = vertices[c].Position;
            Vector3 normal = Vector3.Cross(pb - pa, pc - pa);
            vertices[a].Normal += normal;
            vertices[b].Normal += normal;
            vertices[c].Normal += normal;

            // A level crosses a triangle on two of its edges or on none: one segment per crossing.
            for (int l = 0; l < ContourLevels; l++)
            {
                float level = -10 + 20f * (l + 0.5f) / ContourLevels;
                Vector3 color = Ramp(color1, color2, level);
                foreach (var e in new[] { (pa, pb), (pb, pc), (pc, pa) })
                {
                    float da = e.Item1.Y - level, db = e.Item2.Y - level;
                    if ((da < 0) == (db < 0))
                        continue;
                    Vector3 q = Vector3.Lerp(e.Item1, e.Item2, da / (da - db));
                    q.Y = -10;
                    contour.Add(new VertexPositionNormalColor(q, Vector3.Up, color));
                }
            }
        }

        static Vector3 Ramp(Color color1, Color color2, float y)
        {
            return Color.Lerp(color1, color2, (y + 10) / 20).ToVector3();
        }

        /// <summary>
        /// Drops the GPU buffers; Draw creates them again from the kept vertices.
        /// </summary>
        public void Reset()
        {
            vertexBuffer?.Dispose();
            contourBuffer?.Dispose();
            triangleBuffer?.Dispose();
            lineBuffer?.Dispose();
            vertexBuffer = contourBuffer = null;
            triangleBuffer = lineBuffer = null;
        }

        public void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha)
        {
            // Loading hides the graph, so a finished build is taken over before Visible is read.
            TakeBuild();
            if (!Visible || mesh == null || mesh.Vertices == null)
                return;

            GraphicsDevice device = GraphicsDevice;
            if (effect == null)
            {
                effect = new BasicEffect(device) { VertexColorEnabled = true };
                effect.EnableDefaultLighting();
            }
            if (vertexBuffer == null)
            {
                vertexBuffer = new VertexBuffer(device, VertexPositionNormalColor.VertexDeclaration, mesh.Vertices.Length, BufferUsage.WriteOnly);
                vertexBuffer.SetData(mesh.Vertices);
                triangleBuffer = CreateIndices(device, mesh.Triangles);
                lineBuffer = CreateIndices(device, mesh.Lines);
                if (mesh.Contour.Length > 0)
                {
                    contourBuffer = new VertexBuffer(device, VertexPositionNormalColor.VertexDeclaration, mesh.Contour.Length, BufferUsage.WriteOnly);
                    contourBuffer.SetData(mesh.Contour);
                }
            }

            device.RasterizerState = RasterizerState.CullNone;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.DepthRead;
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;

            device.SetVertexBuffer(vertexBuffer);
            if (triangleBuffer != null && SolidAlpha > 0)
                DrawIndexed(device, triangleBuffer, PrimitiveType.TriangleList, mesh.Triangles.Length / 3, true, SolidAlpha * alpha);
            if (lineBuffer != null && WireAlpha > 0)
                DrawIndexed(device, lineBuffer, PrimitiveType.LineList, mesh.Lines.Length / 2, false, WireAlpha * alpha);
            if (contourBuffer != null && IsContourEnabled)
            {
                device.SetVertexBuffer(contourBuffer);
                effect.LightingEnabled = false;
                effect.Alpha = alpha;
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    device.DrawPrimitives(PrimitiveType.LineList, 0, mesh.Contour.Length / 2);
                }
            }
            device.SetVertexBuffer(null);
            device.Indices = null;
        }

        void DrawIndexed(GraphicsDevice device, IndexBuffer indices, PrimitiveType type, int count, bool lit, float alpha)
        {
            device.Indices = indices;
            effect.LightingEnabled = lit;
            effect.Alpha = alpha;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawIndexedPrimitives(type, 0, 0, count);
            }
        }

        static IndexBuffer CreateIndices(GraphicsDevice device, short[] indices)
        {
            if (indices.Length == 0)
                return null;
            var buffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            buffer.SetData(indices);
            return buffer;
        }
    }
}
