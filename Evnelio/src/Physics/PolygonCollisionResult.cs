using Microsoft.Xna.Framework;

namespace Evnelio.Physics
{
    /*
     * PolygonCollisionResult holds information about the result of a collision between two polygons.
     * It contains the following fields:
        WillIntersect - if the movement of the polygons would result in a collision
        Intersect - if the polygons are already colliding
        MinimumTranslationVector - the vector that should be applied to resolve the collision.  Only occurs if Intersect is true.
    */
    public struct PolygonCollisionResult
    {
        /// <summary>
        /// Set when the movement would cause contact, even if there is no contact yet.
        /// </summary>
        public bool WillIntersect;
        public bool Intersect;
        /// <summary>
        /// Meaningful only when Intersect is true; otherwise it holds its default zero.
        /// </summary>
        public Vector2 MinimumTranslationVector;
    }
}
