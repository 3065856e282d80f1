using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;
using Evnelio.SwordViewer;
using Evnelio.Quests;

namespace Evnelio
{
    class Global
    {
        public static bool IsWideScreen;
        public static bool IsLowRez;

        public static string fileName_options = "Brand_Options";
        public static string fileName_save = "Brand_Save_";
        public static string fileName_closedSave = "Brand_ClosedSave_";
        public static string containerName = "Brand_Data";

        public static IAsyncSaveDevice SaveDevice;

        public static object SpritebatchLock = new Object();
        public static int GameLevel = 0;
        public static int SaveGameID;
        public static DateTime StartPlayed = DateTime.Now; 
        public static DateTime TimePlayed = new DateTime();
        public static Gamer CurrentGamer;
        public static QuestManager QuestManager;

        public static float MusicVolume = 0.3f;
        public static float SoundVolume = 1f;
        public static bool MusicPopupOn = true;
        public static bool AvatarMode = false;

        public static GameplayScreen Game;
        public static SwordViewerScreen SwordViewer;
        public static SwordView SwordView;
        public static ScreenManager ScreenManager;
        public static LoadingScreen LoadingScreen;
        public static Random Rand = new Random();
        public static int maxLevel = 5;

        public static Player Player;
        public static float DeltaTime;

        /// <summary>
        /// DrawOrder of effects; PlayerPowerGFX matches the sun dust's 600 in SunDust.
        /// </summary>
        public enum DrawPriority
        {
            Splatter = 500,
            PlayerPowerGFX = 600
        }

        /// <summary>
        /// Full-circle arctangent of Y over X, returning radians in roughly -Pi to Pi. Argument
        /// order is (X, Y), the reverse of Math.Atan2.
        /// </summary>
        public static float ArcTanAngle(float X, float Y)
        {
            if (X == 0)
            {
                // Any positive Y with X of 0 is straight up; 0 or a negative Y returns minus a
                // quarter turn.
                if (Y > 0) return MathHelper.PiOver2;
                return -MathHelper.PiOver2;
            }

            if (X > 0)
                return (float)Math.Atan(Y / X);
            if (X < 0)
            {
                // Atan alone only covers -Pi/2 to Pi/2, so a negative X needs a half turn added or
                // removed to land in the right quadrant. For example, X = -1 and Y = 1 gives -Pi/4
                // + Pi = 3Pi/4.
                if (Y > 0) return (float)Math.Atan(Y / X) + MathHelper.Pi;
                return (float)Math.Atan(Y / X) - MathHelper.Pi;
            }
            // Only reached when X is NaN, because every real X is caught by one of the checks
            // above.
            return 0;
        }

        /// <summary>
        /// Pitch (X) and yaw (Y) in radians that point from one position toward another. Z stays 0.
        /// If both points are equal, Normalize gets a zero vector and the result is NaN.
        /// </summary>
        public static Vector3 AngleTo(Vector3 from, Vector3 location)
        {
            Vector3 angle = new Vector3();
            Vector3 direction = Vector3.Normalize(location - from);
            // Y of the unit vector is the sine of the pitch, so Asin stays within -Pi/2 to Pi/2.
            angle.X = (float)Math.Asin(direction.Y);
            angle.Y = ArcTanAngle(-direction.Z, -direction.X);
            return angle;
        }

        /// <summary>
        /// Rebuilds pitch, yaw and roll from where the rotation sends Forward and Up.
        /// </summary>
        static public Vector3 QuaternionToEuler(Quaternion rotation)
        {
            Vector3 v = new Vector3();
            Vector3 dir = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, rotation);

            v = Global.AngleTo(Vector3.Zero, dir);
            // Looking straight up or down makes yaw and roll the same axis, so yaw is read from
            // the up vector and roll is fixed at 0. These exact float comparisons only match when
            // Asin returns exactly a quarter turn.
            if (v.X == MathHelper.PiOver2)
            {
                v.Y = Global.ArcTanAngle(up.Z, up.X);
                v.Z = 0;

            }
            else if (v.X == -MathHelper.PiOver2)
            {
                v.Y = Global.ArcTanAngle(-up.Z, -up.X);
                v.Z = 0;
            }
            else
            {
                // Undo yaw first, then pitch, so the remaining tilt of the up vector is the roll
                // alone. Swapping these two steps gives a different roll.
                up = Vector3.Transform(up, Matrix.CreateRotationY(-v.Y));
                up = Vector3.Transform(up, Matrix.CreateRotationX(-v.X));
                v.Z = Global.ArcTanAngle(up.Y, -up.X);
            }
            return v;
        }

        /// <summary>
        /// Takes a Vector2 position, diameter and angle to find the
        /// point on the circle.
        /// </summary>
        /// <param name="_position">Vector2: the center of the circle.</param>
        /// <param name="_diameter">float: the diameter of the circle.</param>
        /// <param name="_angle">float: the angle around the circle.</param>
        /// <returns>Vector2: the position on the circle.</returns>
        public static Vector2 PointOnCircle(Vector2 _position,
                                            float _diameter,
                                            float _angle)
        {
            Vector2 retVector = Vector2.Zero;

            // The value is used as a radius despite its name: a "diameter" of 10 places the point
            // 10 units from the center.
            retVector.X = _diameter * (float)Math.Cos(_angle) + _position.X;
            retVector.Y = _diameter * (float)Math.Sin(_angle) + _position.Y;

            return retVector;
        }

        /// <summary>
        /// Takes a model, and returns a bounding box in model space.
        /// </summary>
        public static BoundingBox GetBoundingBoxFromModel(Model model)
        {
            // Starting at the extreme values lets the first vertex replace both corners. A model
            // with no vertices returns an inverted box, with Min at MaxValue and Max at MinValue.
            Vector3 vectorMin = new Vector3(
                float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 vectorMax = new Vector3(
                float.MinValue, float.MinValue, float.MinValue);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Vertex declaration, which defines the vertex format
                    int vertexStride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;

                    // Total size of the vertex data in bytes
                    int totalVertices = meshPart.NumVertices * vertexStride;

                    // Raw vertex position data
                    float[] vertexData = new float[totalVertices / sizeof(float)];
                    // Reads this part's vertices from its offset in the buffer, which parts may
                    // share. Assumes position is the first three floats of each vertex. Strides
                    // that are not a multiple of 4 bytes would misalign the reads.
                    meshPart.VertexBuffer.GetData(meshPart.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, sizeof(float));

                    // Find minimum and maximum xyz values for this mesh part
                    for (int i = 0; i < totalVertices / sizeof(float); i += vertexStride / sizeof(float))
                    {
                        Vector3 vectorTest = new Vector3(vertexData[i],
                            vertexData[i + 1], vertexData[i + 2]);

                        // update our values from this vertex
                        vectorMin = Vector3.Min(vectorMin, vectorTest);
                        vectorMax = Vector3.Max(vectorMax, vectorTest);
                    }
                }
            }
            // create and return bounding box
            return new BoundingBox(vectorMin, vectorMax);
        }

        /// <summary>
        /// Same scan as above, but each position is transformed first, so the box is in the space
        /// of the transform. The box is axis aligned around the transformed points and is not a
        /// rotated copy of the local box.
        /// </summary>
        public static BoundingBox GetBoundingBoxFromMesh(ModelMesh mesh,
                                                         Matrix transform)
        {
            Vector3 vectorMin = new Vector3(
                float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 vectorMax = new Vector3(
                float.MinValue, float.MinValue, float.MinValue);

            foreach (ModelMeshPart meshPart in mesh.MeshParts)
            {
                // Vertex declaration, which defines the vertex format
                int vertexStride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;

                // Total size of the vertex data in bytes
                int totalVertices = meshPart.NumVertices * vertexStride;

                // Raw vertex position data
                float[] vertexData = new float[totalVertices / sizeof(float)];
                meshPart.VertexBuffer.GetData(meshPart.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, sizeof(float));

                // Find minimum and maximum xyz values for this mesh part
                for (int i = 0; i < totalVertices / sizeof(float);
                            i += vertexStride / sizeof(float))
                {
                    Vector3 vectorTest =
                        Vector3.Transform(new Vector3(vertexData[i],
                        vertexData[i + 1], vertexData[i + 2]), transform);

                    // update our values from this vertex
                    vectorMin = Vector3.Min(vectorMin, vectorTest);
                    vectorMax = Vector3.Max(vectorMax, vectorTest);
                }
            }

            // create and return bounding box
            return new BoundingBox(vectorMin, vectorMax);
        }

        /// <summary>
        /// Returns true if a point is in a Rectangle.
        /// </summary>
        /// <param name="_point">Vector2: the X and Y value of the point.</param>
        /// <param name="_rect">Rectangle: the rectangle to test,</param>
        /// <returns>Bool: true if the point is in the rectangle,
        /// false otherwise.</returns>
        public static bool PointInRectangle(Vector2 _point, Rectangle _rect)
        {
            if (_point.X < _rect.X)
                return false;
            if (_point.Y < _rect.Y)
                return false;
            // Right and bottom edges are exclusive, matching Rectangle.Contains, so a 10-wide
            // rectangle at X 0 accepts 0 up to 9.99.
            if (_point.X >= (_rect.X + _rect.Width))
                return false;
            if (_point.Y >= (_rect.Y + _rect.Height))
                return false;

            return true;
        }

        public enum Powers
        {
            REFINE,
            STRENGTHEN,
            SHARPEN,
            POISON,
            DEMON,
            SUN,
            FIRE,
            TIME,
            SHADOW,
            /// <summary>
            /// COUNT is a sentinel for the number of powers and must stay last.
            /// </summary>
            COUNT
        }
    }
}
