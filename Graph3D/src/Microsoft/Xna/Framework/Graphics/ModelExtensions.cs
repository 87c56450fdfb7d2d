/*
 * Draws every mesh of an XNA Model unlit, in one diffuse color and alpha.
 */
namespace Microsoft.Xna.Framework.Graphics {
    public static class ModelExtensions {

        public static void Draw(this Model m, Matrix world, Matrix view, Matrix projection, Vector3 color, float alpha) {
            foreach (ModelMesh mesh in m.Meshes) {
                foreach (BasicEffect effect in mesh.Effects) {
                    effect.EnableDefaultLighting();
                    effect.World = world;
                    effect.View = view;
                    // Lighting is switched off right after EnableDefaultLighting, so the mesh is
                    // colored only by DiffuseColor and Alpha. The foreach cast requires every
                    // effect to be a BasicEffect.
                    effect.LightingEnabled = false;
                    effect.Projection = projection;
                    effect.DiffuseColor = color;
                    effect.Alpha = alpha;
                }
                mesh.Draw();
            }
        }
    }
}
