/*
 * Pairs a position with a texture coordinate, laid out for the graphics device by the matching
 * VertexDeclaration.
 */
namespace Evnelio {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public struct VertexTexCoord
    {
        public Vector3 Position;
        private Vector2 texCoord;

        public VertexTexCoord(Vector3 position, Vector2 texCoord)
        {
            Position = position;
            this.texCoord = texCoord;
        }

        /// <summary>
        /// The texture coordinate starts 12 bytes in, right after Position's three floats, matching
        /// the field order.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );
    }
}
