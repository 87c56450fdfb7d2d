/*
 * Defines a vertex carrying a position and a normal, and exposes its memory layout to the XNA
 * graphics API through IVertexType.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct VertexPositionNormal : IVertexType
{
    /// <summary>
    /// The normal starts at byte 12, right after the three position floats, so these offsets must
    /// stay in step with the field order below.
    /// </summary>
    public static readonly VertexDeclaration VertexDeclaration =
        new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3,
                VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3,
                VertexElementUsage.Normal, 0)
        );

    public Vector3 Position;
    public Vector3 Normal;

    public VertexPositionNormal(Vector3 position, Vector3 normal)
    {
        this.Position = position;
        this.Normal = normal;
    }

    VertexDeclaration IVertexType.VertexDeclaration
    {
        get { return VertexDeclaration; }
    }
}
