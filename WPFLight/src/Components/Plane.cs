/*
 * Draws one quad in the 3D scene with a BasicEffect that it creates lazily, taking the world, view
 * and projection matrices on each call.
 */
namespace WPFLight.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A flat quad in the 3D scene: corners top-left, top-right, bottom-left, bottom-right (strip order),
    /// drawn in one translucent colour, both faces, without writing depth.
    /// </summary>
    public class Plane : GameComponent, IDrawable3D
    {
        private readonly VertexPosition[] vertices;
        private readonly Color color;
        private BasicEffect effect;

        public Plane(Game game, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Color color)
            : base(game)
        {
            // The vertices keep the constructor's order, and the strip of four draws two
            // triangles, so the corners must come in strip order.
            vertices = new[] { new VertexPosition(v1), new VertexPosition(v2), new VertexPosition(v3), new VertexPosition(v4) };
            this.color = color;
        }

        public void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha)
        {
            var device = Game.GraphicsDevice;
            // The effect is built again if it is missing, disposed or tied to another graphics
            // device. Its colour is set only then.
            if (effect == null || effect.IsDisposed || effect.GraphicsDevice != device)
                effect = new BasicEffect(device) { DiffuseColor = color.ToVector3() };
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            // For example, colour alpha 128 and a given alpha of 0.5 give about 0.25.
            effect.Alpha = color.A / 255f * alpha;
            // These device states stay set after the call, so whatever draws next inherits alpha
            // blending, read-only depth and no culling.
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }
    }
}
