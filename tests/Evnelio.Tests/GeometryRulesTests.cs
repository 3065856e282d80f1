/*
 * Checks the game's geometry helpers by calling them directly: the angle toward a target, ray
 * casts along a wall's edge, a prop's culling sphere under its transform, and bounding boxes of
 * mesh parts that share one vertex buffer. Most tests run in the test process. The bounding-box
 * test needs a graphics device, so it hands a script to GameDriver.Play, which runs it on the real
 * game in a child process. A small StaticProp subclass exposes the protected sphere so it can be
 * checked.
 */
using System.Collections;
using System.Collections.Generic;
using Evnelio.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// The game's geometry, called directly: angles, ray casts, culling spheres and bounding boxes.
    /// </summary>
    public class GeometryRulesTests
    {
        #region Rules: angles
        [Fact]
        public void AYawAlongTheAxisWithSomePitchPointsTheWayOfTheTarget()
        {
            // Up and to the left: the unit direction is (-0.71, 0.71, 0), a quarter turn of yaw.
            Vector3 angle = Global.AngleTo(Vector3.Zero, new Vector3(-1, 1, 0));
            // Compared to four decimal places, since float trigonometry does not land exactly on
            // the constants.
            Assert.Equal(MathHelper.PiOver4, angle.X, 4);
            Assert.Equal(MathHelper.PiOver2, angle.Y, 4);
        }
        #endregion

        #region Rules: ray casts
        [Fact]
        public void ARayAlongAWallsEdgeStopsWhereTheEdgeBegins()
        {
            // The box's points are (4,1), (4,3), (6,3) and (6,1), so its bottom edge runs along y
            // = 1 from x = 4 to x = 6, the same line the rays follow.
            List<Polygon> polygons = new List<Polygon> { LevelTests.Box(4, 1, 2, 2, "Level") };
            string[] blockers = { "Level" };

            // Along the line of the wall's bottom edge but short of it: nothing is hit.
            RayCastResult r = CollisionDetection.RayCast(new Vector2(0, 1), new Vector2(3, 1), polygons, blockers);
            Assert.False(r.Intersect);
            // With no hit, the reported point is the ray's own end.
            Assert.Equal(new Vector2(3, 1), r.IntersectPoint);

            // Ending within the edge: the wall's corner is hit.
            r = CollisionDetection.RayCast(new Vector2(0, 1), new Vector2(5, 1), polygons, blockers);
            Assert.True(r.Intersect);
            // The hit is at x = 4, where the edge begins, not at the ray's end at x = 5.
            Assert.Equal(new Vector2(4, 1), r.IntersectPoint);
        }

        #endregion

        #region Rules: culling spheres and bounding boxes
        [Fact]
        public void APropsCullingSphereTurnsAndScalesWithItsTransform()
        {
            new GameplayScreen(GameplayScreen.GameLevel.NECRO);
            ModelMesh mesh = new ModelMesh(null, new List<ModelMeshPart>());
            mesh.Name = "prop";
            mesh.BoundingSphere = new BoundingSphere(new Vector3(2, 0, 0), 1);
            // Doubled, a quarter turn about Z, then moved 10 along X.
            Prop prop = new Prop(Matrix.CreateScale(2) * Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateTranslation(10, 0, 0));
            prop.Init(mesh);
            // Traced: the sphere's center (2,0,0) is doubled to (4,0,0), turned a quarter about Z
            // to (0,4,0), then moved to (10,4,0); the radius 1 doubles to 2.
            Assert.Equal(10f, prop.Sphere.Center.X, 4);
            Assert.Equal(4f, prop.Sphere.Center.Y, 4);
            Assert.Equal(2f, prop.Sphere.Radius, 4);
        }

        /// <summary>
        /// Exists only to read the protected bounding sphere that Init computes.
        /// </summary>
        class Prop : StaticProp
        {
            public Prop(Matrix _transform) : base(_transform) { }

            public BoundingSphere Sphere { get { return m_boundingSphere; } }
        }

        [Fact]
        public void BoxesOfMeshPartsSharingAVertexBufferHoldEachPartsOwnVertices()
        {
            GameDriver.Play(typeof(GeometryRulesTests), nameof(SharedBufferScript));
        }

        /// <summary>Needs the game's graphics device for the vertex buffer.</summary>
        static IEnumerable SharedBufferScript(GameDriver d)
        {
            // The first step ends here, so the rest of the script runs on the next drawn frame.
            yield return null;
            GraphicsDevice device = Global.ScreenManager.GraphicsDevice;
            VertexBuffer buffer = new VertexBuffer(device, VertexPositionColor.VertexDeclaration, 4, BufferUsage.None);
            buffer.SetData(new[] {
                new VertexPositionColor(new Vector3(0, 0, 0), Color.White), new VertexPositionColor(new Vector3(1, 1, 1), Color.White),
                new VertexPositionColor(new Vector3(5, 5, 5), Color.White), new VertexPositionColor(new Vector3(6, 7, 8), Color.White) });
            // The second part is the buffer's last two vertices.
            ModelMeshPart first = new ModelMeshPart { VertexBuffer = buffer, VertexOffset = 0, NumVertices = 2 };
            ModelMeshPart second = new ModelMeshPart { VertexBuffer = buffer, VertexOffset = 2, NumVertices = 2 };
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { second });
            // The expected box holds only vertices 2 and 3. Reading from offset 0 would give
            // (0,0,0) to (1,1,1) instead.
            Assert.Equal(new BoundingBox(new Vector3(5, 5, 5), new Vector3(6, 7, 8)), Global.GetBoundingBoxFromMesh(mesh, Matrix.Identity));

            ModelBone bone = new ModelBone();
            ModelMesh both = new ModelMesh(device, new List<ModelMeshPart> { first, second });
            Model model = new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { both });
            // Both parts together span the union of their boxes: (0,0,0) from the first part up to
            // (6,7,8) from the second.
            Assert.Equal(new BoundingBox(Vector3.Zero, new Vector3(6, 7, 8)), Global.GetBoundingBoxFromModel(model));
        }
        #endregion
    }
}
