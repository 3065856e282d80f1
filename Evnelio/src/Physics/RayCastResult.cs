/*
 * Holds a ray cast's outcome: hit flag, polygon ID and hit point.
 */
using Microsoft.Xna.Framework;

namespace Evnelio.Physics
{
    public struct RayCastResult
    {
        public bool Intersect;
        public int PolygonID;
        public Vector2 IntersectPoint;
    }
}
