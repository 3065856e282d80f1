/*
 * Provides separating-axis collision tests between two convex polygons, one of them moving, and
 * segment ray casts against lists of polygons. PolygonCollision works in plain floats.
 * PolygonCollision2 scales coordinates and velocity by MULTIPLIER before projecting and divides
 * the result back. PolygonCollisionInt projects through Vector2Int. Each projects both polygons
 * onto every edge normal with the matching ProjectPolygon variant and compares the intervals with
 * IntervalDistance. RayCast walks a polygon list, calling Intersect per polygon, which checks each
 * edge with ProcessIntersection and keeps the point nearest the ray start.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace Evnelio.Physics
{
	//Functions used for collision detection between two polygons
    public static class CollisionDetection
    {
		public const float DETECT_DISTANCE = 75f;			// Two objects must be within this distance of each other to detect collisions
		/// <summary>
		/// Scales coordinates in PolygonCollision2 and PolygonCollisionInt; results are divided by
		/// the same value to return to world units.
		/// </summary>
		public const float MULTIPLIER = 10000f;				// Higher means greater precision on collisions bet x.00001f and x.99999f

		#region float

        /// <summary>
        /// Projects every point onto the axis and keeps the smallest and largest dot product; the
        /// polygon needs at least one point, since point 0 seeds min and max.
        /// </summary>
        public static void ProjectPolygon(ref Vector2 axis, ref Polygon polygon, ref float min, ref float max)
        {
            // To project a point on an axis use the dot product
			Vector2 point = polygon.Points[0];
			float dotProduct;
			Vector2.Dot(ref point, ref axis, out dotProduct);
            min = dotProduct;
            max = dotProduct;
            for (int i = 0; i < polygon.Points.Count; i++) {
				point = polygon.Points[i];
				Vector2.Dot(ref point, ref axis, out dotProduct);
                // The else branch is sufficient because one point cannot lower the minimum and
                // raise the maximum at the same time once point 0 has seeded both.
                if (dotProduct < min) {
                    min = dotProduct;
                } else {
                    if (dotProduct > max) {
                        max = dotProduct;
                    }
                }
            }
        }

		public static void ProjectPolygon2(ref Vector2 axis, ref Polygon polygon, ref float min, ref float max)
		{
			// To project a point on an axis use the dot product
			Vector2 point = polygon.Points[0] * MULTIPLIER;
			float dotProduct;
			Vector2.Dot(ref point, ref axis, out dotProduct);
			min = dotProduct;
			max = dotProduct;
			for (int i = 0; i < polygon.Points.Count; i++)
			{
				point = polygon.Points[i] * MULTIPLIER;
				Vector2.Dot(ref point, ref axis, out dotProduct);
				if (dotProduct < min)
				{
					min = dotProduct;
				}
				else
				{
					if (dotProduct > max)
					{
						max = dotProduct;
					}
				}
			}
		}
		#endregion

		#region int
		public static void ProjectPolygonInt(ref Vector2Int axis, ref Polygon polygon, ref int min, ref int max)
		{
			// To project a point on an axis use the dot product
			Vector2Int point = new Vector2Int(polygon.Points[0] * MULTIPLIER);
			int dotProduct;
			Vector2Int.Dot(ref point, ref axis, out dotProduct);
			min = dotProduct;
			max = dotProduct;
			for (int i = 0; i < polygon.Points.Count; i++)
			{
				point = new Vector2Int(polygon.Points[i] * MULTIPLIER);
				Vector2Int.Dot(ref point, ref axis, out dotProduct);
				if (dotProduct < min)
				{
					min = dotProduct;
				}
				else
				{
					if (dotProduct > max)
					{
						max = dotProduct;
					}
				}
			}
		}

        /// <summary>
        /// Returns the gap between two intervals, positive when they are apart and negative by the
        /// overlap amount. A=[0,2] and B=[3,5] give 3-2=1, a gap; A=[0,4] and B=[3,5] give 3-4=-1,
        /// an overlap of 1.
        /// </summary>
        public static float IntervalDistance(ref float minA, ref float maxA, ref float minB, ref float maxB)
        {
            //Make sure that the A interval is contained in B
            if (minA < minB) {
                // A starts first, so the gap runs from A's end to B's start; otherwise it runs
                // from B's end to A's start.
                return (minB - maxA);
            } else {
                return (minA - maxB);
            }
        }

		public static int IntervalDistanceInt(ref int minA, ref int maxA, ref int minB, ref int maxB)
		{
			//Make sure that the A interval is contained in B
			if (minA < minB)
			{
				return (minB - maxA);
			}
			else
			{
				return (minA - maxB);
			}
		}
		#endregion

        /// <summary>
        /// Polygon B is treated as static and A as moving by velocity. The result reports whether
        /// they overlap now, whether they overlap after the move, and the push that separates them.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(ref Polygon polygonA, ref Polygon polygonB, ref Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
			// A disabled B never collides, whatever A does.
			if (polygonB.Enabled) {
				result.Intersect = true;
				result.WillIntersect = true;

				// Both flags start true and are cleared by the first axis that separates the
				// intervals.
				int edgeCountA = polygonA.Edges.Count;
				int edgeCountB = polygonB.Edges.Count;
				float MTVDistance = float.PositiveInfinity;
				Vector2 MTVAxis = new Vector2();

				//Loop through all the edges of both polygons
				for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++) {
					Vector2 edge;
					if (edgeIndex < edgeCountA)
						edge = polygonA.Edges[edgeIndex];
					else
						edge = polygonB.Edges[edgeIndex - edgeCountA];

					// The perpendicular of each edge is a candidate separating axis; it is
					// normalized so projected lengths stay in world units.
					Vector2 axis = new Vector2();
					axis.X = -edge.Y;
					axis.Y = edge.X;
					
					axis.Normalize();
					float minA = 0;
					float minB = 0;
					float maxA = 0;
					float maxB = 0;
					ProjectPolygon(ref axis, ref polygonA, ref minA, ref maxA);
					ProjectPolygon(ref axis, ref polygonB, ref minB, ref maxB);
                    // A positive gap on any single axis proves the polygons do not overlap now.
                    if (IntervalDistance(ref minA, ref maxA, ref minB, ref maxB) > 0) result.Intersect = false;
					float velocityProjection;
					// Stretching A's interval toward the direction of motion sweeps it over the
					// whole move before the intervals are compared again.
					Vector2.Dot(ref axis, ref velocity, out velocityProjection);
                    if (velocityProjection < 0) minA += velocityProjection;
                    else maxA += velocityProjection;

                    float intervalDistance = IntervalDistance(ref minA, ref maxA, ref minB, ref maxB);
                    if (intervalDistance > 0) result.WillIntersect = false;
                    // Once neither the current nor the swept test can hold, no later axis can
                    // change the outcome.
                    if (!result.Intersect && !result.WillIntersect) break;

					// The absolute value lets an overlap of -0.3 compete as 0.3 when picking the
					// smallest push.
					intervalDistance = Math.Abs(intervalDistance);

					if (intervalDistance < MTVDistance) {
						MTVDistance = intervalDistance;
						MTVAxis = axis;

						// The axis is flipped to point from B's centre toward A's, so adding the
						// vector to A pushes it out of B.
						Vector2 direction = polygonA.Center - polygonB.Center;
						float dotproduct;
						Vector2.Dot(ref direction, ref MTVAxis, out dotproduct);
						if (dotproduct < 0) MTVAxis = -MTVAxis;
					}
                }
				// The push is returned only when the swept test still holds; otherwise it is zero.
				if (result.WillIntersect == true && MTVDistance != float.PositiveInfinity) {
					result.MinimumTranslationVector = MTVAxis * MTVDistance;
                }
                else result.MinimumTranslationVector = Vector2.Zero;
            } else {
                result.Intersect = false;
				result.WillIntersect = false;
			}
			return result;
        }

		/// <summary>
		/// Same test as PolygonCollision with positions, edges and velocity scaled by MULTIPLIER.
		/// </summary>
		public static PolygonCollisionResult PolygonCollision2(ref Polygon _polygonA, ref Polygon _polygonB, ref Vector2 _velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
			Polygon polygonA = _polygonA;
			Polygon polygonB = _polygonB;
			Vector2 velocity = _velocity * MULTIPLIER;

			if (polygonB.Enabled)
            {
				result.Intersect = true;
				result.WillIntersect = true;

				int edgeCountA = polygonA.Edges.Count;
				int edgeCountB = polygonB.Edges.Count;
				float MTVDistance = float.PositiveInfinity;
				Vector2 MTVAxis = new Vector2();

				//Loop through all the edges of both polygons
				for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++) {
					Vector2 edge;
					if (edgeIndex < edgeCountA)
						edge = polygonA.Edges[edgeIndex] * MULTIPLIER;
					else
						edge = polygonB.Edges[edgeIndex - edgeCountA] * MULTIPLIER;

					Vector2 axis = new Vector2();
					axis.X = -edge.Y;
					axis.Y = edge.X;
					
					// Normalizing cancels the edge scaling, so the scale only enters through the
					// projected points.
					axis.Normalize();
					float minA = 0;
					float minB = 0;
					float maxA = 0;
					float maxB = 0;
					ProjectPolygon2(ref axis, ref polygonA, ref minA, ref maxA);
					ProjectPolygon2(ref axis, ref polygonB, ref minB, ref maxB);
					if (IntervalDistance(ref minA, ref maxA, ref minB, ref maxB) > 0) result.Intersect = false;
					float velocityProjection;
					Vector2.Dot(ref axis, ref velocity, out velocityProjection);
					if (velocityProjection < 0) minA += velocityProjection;
					else maxA += velocityProjection;

					float intervalDistance = IntervalDistance(ref minA, ref maxA, ref minB, ref maxB);
					if (intervalDistance > 0) result.WillIntersect = false;
					if (!result.Intersect && !result.WillIntersect) break;

					intervalDistance = Math.Abs(intervalDistance);

					if (intervalDistance < MTVDistance) {
						MTVDistance = intervalDistance;
						MTVAxis = axis;

						// Only the sign of this dot product is used, so scaling both centres does
						// not change the chosen direction.
						Vector2 direction = polygonA.Center * MULTIPLIER - polygonB.Center * MULTIPLIER;
						float dotproduct;
						Vector2.Dot(ref direction, ref MTVAxis, out dotproduct);
						if (dotproduct < 0) MTVAxis = -MTVAxis;
					}
                }
				if (result.WillIntersect == true && MTVDistance != float.PositiveInfinity) {
					// Dividing by MULTIPLIER returns world units: an overlap of 0.25 is measured
					// as 2500 and returned as 0.25.
					result.MinimumTranslationVector = MTVAxis * MTVDistance / MULTIPLIER;
				}
				else
				{
					result.MinimumTranslationVector = Vector2.Zero;
				}
            } else {
                result.Intersect = false;
				result.WillIntersect = false;
			}

			return result;
        }

		/// <summary>
		/// Same test again with projections, interval gaps and the push distance held in integers.
		/// </summary>
		public static PolygonCollisionResult PolygonCollisionInt(ref Polygon _polygonA, ref Polygon _polygonB, ref Vector2 _velocity)
		{
			PolygonCollisionResult result = new PolygonCollisionResult();
			Polygon polygonA = _polygonA;
			Polygon polygonB = _polygonB;
			// Velocity is scaled to match the scaled points in ProjectPolygonInt; edges below are
			// converted without scaling.
			Vector2Int velocity = new Vector2Int(_velocity * MULTIPLIER);

			if (polygonB.Enabled)
			{
				result.Intersect = true;
				result.WillIntersect = true;

				int edgeCountA = polygonA.Edges.Count;
				int edgeCountB = polygonB.Edges.Count;
				int MTVDistance = int.MaxValue;
				Vector2Int MTVAxis = new Vector2Int();

				//Loop through all the edges of both polygons
				for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++)
				{
					Vector2Int edge;
					if (edgeIndex < edgeCountA)
						edge = new Vector2Int(polygonA.Edges[edgeIndex]);
					else
						edge = new Vector2Int(polygonB.Edges[edgeIndex - edgeCountA]);

					Vector2Int axis = new Vector2Int();
					axis.X = -edge.Y;
					axis.Y = edge.X;

					axis.Normalize();
					int minA = 0;
					int minB = 0;
					int maxA = 0;
					int maxB = 0;
					ProjectPolygonInt(ref axis, ref polygonA, ref minA, ref maxA);
					ProjectPolygonInt(ref axis, ref polygonB, ref minB, ref maxB);
					if (IntervalDistanceInt(ref minA, ref maxA, ref minB, ref maxB) > 0) result.Intersect = false;
					int velocityProjection;
					Vector2Int.Dot(ref axis, ref velocity, out velocityProjection);
					if (velocityProjection < 0) minA += velocityProjection;
					else maxA += velocityProjection;

					int intervalDistance = IntervalDistanceInt(ref minA, ref maxA, ref minB, ref maxB);
					if (intervalDistance > 0) result.WillIntersect = false;
					if (!result.Intersect && !result.WillIntersect) break;

					intervalDistance = Math.Abs(intervalDistance);

					if (intervalDistance < MTVDistance)
					{
						MTVDistance = intervalDistance;
						MTVAxis = axis;

						Vector2Int direction = new Vector2Int(polygonA.Center * MULTIPLIER - polygonB.Center * MULTIPLIER);
						int dotproduct;
						Vector2Int.Dot(ref direction, ref MTVAxis, out dotproduct);
						// Flips MTVAxis in place, the integer counterpart of negation in the float
						// versions.
						if (dotproduct < 0) MTVAxis.Reverse();
					}
				}
				if (result.WillIntersect == true && MTVDistance != float.PositiveInfinity)
				{
					Vector2Int MTV = MTVAxis * MTVDistance;
					// MULTIPLIER is a float, so the division stays in floating point and
					// fractional results are not truncated.
					result.MinimumTranslationVector.X = MTV.X / MULTIPLIER;
					result.MinimumTranslationVector.Y = MTV.Y / MULTIPLIER;
				}
				else
				{
					result.MinimumTranslationVector = Vector2.Zero;
				}
			}
			else
			{
				result.Intersect = false;
				result.WillIntersect = false;
			}

			return result;
		}

        public static RayCastResult RayCast(Vector2 _point1, Vector2 _point2, List<Polygon> _polygons, string[] tags)
        {
            // An exception index of -1 skips no polygon, since loop indexes start at 0.
            return RayCast(_point1, _point2, _polygons, tags, -1);
        }

		/// <summary>
		/// Finds the nearest hit along the segment among polygons whose Tag matches one of tags.
		/// PolygonID is the list index of the hit, and _exceptionID is compared with that index
		/// too.
		/// </summary>
		public static RayCastResult RayCast(Vector2 _point1, Vector2 _point2, List<Polygon> _polygons, string[] tags, int _exceptionID)
        {
            RayCastResult result = new RayCastResult();
            // Starting at _point2 means a hit counts only when strictly nearer than the segment's
            // far end.
            Vector2 point = _point2;
			Vector2 thisPoint = point;

            for (int i = 0; i < _polygons.Count; i++)
            {
				if (i != _exceptionID) {
					thisPoint = Intersect(_point1, _point2, _polygons[i]);
					// The distance test runs before the tag test, but point only moves on a tag
					// match, so polygons with other tags never block the ray.
					if (Vector2.DistanceSquared(_point1, thisPoint) < Vector2.DistanceSquared(_point1, point))
					{
						for (int j = 0; j < tags.Length; j++)
						{
							if (_polygons[i].Tag == tags[j])
							{
								point = thisPoint;
								result.Intersect = true;
								result.PolygonID = i;
								// Setting j to the end stops checking further tags once one has
								// matched.
								j = tags.Length;
							}
						}
					}
				}
            }
            // Without any hit, the returned point is _point2 and Intersect is left as the new
            // result set it.
            result.IntersectPoint = point;

            return result;
        }

        /// <summary>
        /// Returns the crossing nearest _point1 over all edges, or _point2 when the polygon is
        /// disabled or nothing crosses.
        /// </summary>
        public static Vector2 Intersect(Vector2 _point1, Vector2 _point2, Polygon _polygon)
        {
            Vector2 point = _point2;
			Vector2 thisPoint = point;

            if (_polygon.Enabled)
            {
                // The last point pairs with point 0, so the closing edge is tested too.
                for (int i = 0; i < _polygon.Points.Count; i++)
                {
					Vector2 point3 = _polygon.Points[i];
					Vector2 point4;
                    if (i < _polygon.Points.Count - 1)
                        point4 = _polygon.Points[i + 1];
                    else
                        point4 = _polygon.Points[0];

                    thisPoint = ProcessIntersection(_point1, _point2, point3, point4);
                    if (thisPoint != Vector2.Zero && Vector2.Distance(_point1, thisPoint) < Vector2.Distance(_point1, point))
                    {
                        point = thisPoint;
                    }
                }
            }

            return point;
        }

		/// <summary>
		/// Solves the intersection of two segments with the parametric form. fraction12 is the
		/// fraction along segment 1 to 2, and fraction34 is the fraction along segment 3 to 4.
		/// Both must lie in [0, 1] for the segments to cross.
		/// </summary>
		private static Vector2 ProcessIntersection(Vector2 _point1, Vector2 _point2, Vector2 _point3, Vector2 _point4)
		{
			// Numerators of the parametric solution: fraction12 locates the crossing along 1 to 2
			// and fraction34 along 3 to 4, once divided by denom. For the segment (0,0) to (2,0)
			// and the edge (1,-1) to (1,1), fraction12 = 2 and fraction34 = 2.
			float fraction12 = (_point4.X - _point3.X) * (_point1.Y - _point3.Y) - (_point4.Y - _point3.Y) * (_point1.X - _point3.X);
			float fraction34 = (_point2.X - _point1.X) * (_point1.Y - _point3.Y) - (_point2.Y - _point1.Y) * (_point1.X - _point3.X);
			// The cross product of the two directions; in the example it is 4, so both fractions
			// become 0.5 and the crossing lands at (1,0).
			float denom = (_point4.Y - _point3.Y) * (_point2.X - _point1.X) - (_point4.X - _point3.X) * (_point2.Y - _point1.Y);
			Vector2 finalPosition = Vector2.Zero;

			// A denominator near zero means the segments are parallel. If they are also collinear
			// and overlap, the hit is where the overlap starts, nearest _point1.
			if (Math.Abs(denom) <= 0.00001f)
			{
				if (Math.Abs(fraction12) <= 0.00001f && Math.Abs(fraction34) <= 0.00001f)
				{
					Vector2 ray = _point2 - _point1;
					float along3 = Vector2.Dot(_point3 - _point1, ray);
					float along4 = Vector2.Dot(_point4 - _point1, ray);
					// along3 and along4 are positions along the ray scaled by its length, so the
					// overlap test compares them with the squared length, not with 1.
					if (Math.Max(along3, along4) >= 0f && Math.Min(along3, along4) <= ray.LengthSquared())
					{
						finalPosition = Math.Min(along3, along4) <= 0f ? _point1 : (along3 < along4 ? _point3 : _point4);
					}
				}
				return finalPosition;
			}
			fraction12 /= denom;
			fraction34 /= denom;
			// Fractions outside [0,1] mean the lines cross beyond one of the segments, and
			// Vector2.Zero is returned.
			if (fraction12 >= 0f && fraction12 <= 1f && fraction34 >= 0f && fraction34 <= 1f)
			{
				finalPosition.X = _point1.X + fraction12 * (_point2.X - _point1.X);
				finalPosition.Y = _point1.Y + fraction12 * (_point2.Y - _point1.Y);
			}
			return finalPosition;
		}
    }
}
