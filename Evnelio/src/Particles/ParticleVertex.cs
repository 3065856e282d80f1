/*
 * Lays out one particle vertex for the GPU: a corner, a position, a velocity, a random color and a
 * time value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Evnelio.Particles
{
	struct ParticleVertex
	{
		public const int SizeInBytes = 36;
		
		/// <summary>
		/// Offsets follow the field sizes: Short2 takes 4 bytes, each Vector3 12, Color 4 and the
		/// float 4. That gives offsets 0, 4, 16, 28 and 32, ending at 36 to match SizeInBytes, so
		/// the fields must keep this order.
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
			new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
			new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
			new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0));
		
		public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;
    }
}
