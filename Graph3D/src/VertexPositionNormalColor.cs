/*
 * Defines a vertex carrying position, normal and color, and exposes its memory layout to the XNA
 * graphics API through IVertexType.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct VertexPositionNormalColor : IVertexType
{
    /// <summary>
    /// Offsets 0, 12 and 24 match the three Vector3 fields in declaration order; reordering the
    /// fields without updating these offsets would misread the vertex data.
    /// </summary>
    public static readonly VertexDeclaration VertexDeclaration =
        new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3,
                VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3,
                VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector3,
                VertexElementUsage.Color, 0)
        );

    public Vector3 Position;
    public Vector3 Normal;

    /// <summary>
    /// Stored as three floats rather than packed bytes, matching the Vector3 color element declared
    /// above.
    /// </summary>
    public Vector3 Color;

    public VertexPositionNormalColor(Vector3 position, Vector3 normal, Vector3 color)
    {
        this.Position = position;
        this.Normal = normal;
        this.Color = color;
    }

    VertexDeclaration IVertexType.VertexDeclaration
    { get { return VertexDeclaration; } }
}
