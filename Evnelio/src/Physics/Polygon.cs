/*
 * Holds a 2D polygon as an ordered point list plus derived edge vectors, each running from one
 * point to the next, with the last closing back to the first. After the points are filled, one of
 * the two build methods must run to create the edges and cache the point count used for the
 * center. BuildEdgesOrdered also computes the detection distances and clears the collided list.
 * Reset and Copy let an instance be refilled and reused.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Evnelio.Physics
{
    public class Polygon
    {
        public bool Enabled
        {
            get{return m_enabled;}
            set{m_enabled = value;}
        }
        public string Tag = "";
        public int ID;
        public bool CalculateCenter = true;
        public bool DistanceToggleable = true;
        public bool HasBeenChecked;

        /// <summary>
        /// Reset and BuildEdgesOrdered fill the five slots with -1.
        /// </summary>
        public int[] CollidedList = new int[5];
        public int CollidedListCurrent;

        private float m_detectDistance;
        private float m_detectXDistance;
        private float m_detectYDistance;
        private float m_pointCountMultiplier;
        private List<Vector2> points = new List<Vector2>();
        private List<Vector2> edges = new List<Vector2>();
        private bool m_enabled = true;
        private Vector2 m_center = Vector2.Zero;

        public Polygon()
        {
        }

        public Polygon(Polygon _polygon)
        {
            // Only points and tag are carried over; edges, detection distances and center come
            // from a fresh ordered build.
            points = new List<Vector2>(_polygon.Points);
            BuildEdgesOrdered();
            Tag = _polygon.Tag;
        }

        /// <summary>
        /// Builds only the edges and the center cache; detection distances and the collided list
        /// keep their previous values.
        /// </summary>
        public void BuildEdges()
        {
            edges.Clear();
            Vector2 p1;
            Vector2 p2;
            for (int i = 0; i < points.Count; i++)
            {
                p1 = points[i];
                if (i + 1 >= points.Count)
                {
                    p2 = points[0];
                }
                else
                {
                    p2 = points[i + 1];
                }
                edges.Add(p2 - p1);
            }

            InitCenter();
        }

        public void BuildEdgesOrdered()
        {
            edges.Clear();
            // The maxima start over, so a rebuild reflects the current edges alone.
            m_detectDistance = 0;
            m_detectXDistance = 0;
            m_detectYDistance = 0;
            Vector2 p1;
            Vector2 p2;
            float tempDistance;
            float tempAxisDistance;
            for (int i = 0; i < points.Count; i++)
            {
                p1 = points[i];
                if (i + 1 < points.Count)
                {
                    p2 = points[i + 1];
                }
                else
                {
                    p2 = points[0];
                }
                edges.Add(p2 - p1);
                // The detection distance tracks the largest squared edge length, while the X and Y
                // maxima track the largest absolute edge extent per axis.
                tempDistance = edges[edges.Count - 1].LengthSquared();
                if (tempDistance > m_detectDistance)
                    m_detectDistance = tempDistance;
                tempAxisDistance = Math.Abs(edges[edges.Count - 1].X);
                if (tempAxisDistance > m_detectXDistance)
                    m_detectXDistance = tempAxisDistance;
                tempAxisDistance = Math.Abs(edges[edges.Count - 1].Y);
                if (tempAxisDistance > m_detectYDistance)
                    m_detectYDistance = tempAxisDistance;
            }
            // Each maximum is halved, then the squared-length value is floored at 4 and raised by
            // 630: a square of side 10 gives 100, then 50, then 680, with X and Y distances of 5.
            m_detectDistance *= 0.5f;
            m_detectXDistance *= 0.5f;
            m_detectYDistance *= 0.5f;

            if (m_detectDistance < 4)
            {
                m_detectDistance = 4;
            }

            m_detectDistance += 630;

            // reset collided collsions
            for (int i = 0; i < CollidedList.Length; i++)
            {
                CollidedList[i] = -1;
            }

            InitCenter();
        }

        protected void InitCenter()
        {
            float x = 0;
            float y = 0;
            for (int i = 0; i < points.Count; i++)
            {
                x += points[i].X;
                y += points[i].Y;
            }
            // With no points this is infinity and the center becomes NaN; Center reuses this
            // multiplier, so it reflects the point count at the last build.
            m_pointCountMultiplier = 1f / points.Count;
            m_center = new Vector2(x * m_pointCountMultiplier, y * m_pointCountMultiplier);
        }

        public List<Vector2> Edges
        {
            get { return edges; }
        }

        public List<Vector2> Points
        {
            get { return points; }
        }

        /// <summary>
        /// When CalculateCenter is false, the center cached at the last build is returned, and it
        /// does not follow Offset.
        /// </summary>
        public Vector2 Center
        {
            get
            {
                // Recomputed on every read so offsets show up at once, but divided by the cached
                // count, so adding or removing points without a rebuild skews it.
                if (CalculateCenter)
                {
                    {
                        float x = 0;
                        float y = 0;
                        for (int i = 0; i < points.Count; i++)
                        {
                            x += points[i].X;
                            y += points[i].Y;
                        }
                        return new Vector2(x * m_pointCountMultiplier, y * m_pointCountMultiplier);
                    }
                }
                else
                    return m_center;
            }
        }

        public Vector3 Center3d
        {
            get
            {
                Vector2 c = Center;
                return new Vector3(c.X, c.Y, 0);
            }
        }

        /// <summary>
        /// Offset the polygon by vector
        /// </summary>
        public void Offset(Vector2 v)
        {
            Offset(v.X, v.Y);
        }

        /// <summary>
        /// Offset the polygon by parameters
        /// </summary>
        public void Offset(float x, float y)
        {
            // Only points move; a translation leaves edges unchanged, so the detection distances
            // still match.
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 p = points[i];
                points[i] = new Vector2(p.X + x, p.Y + y);

            }
        }

        public override string ToString()
        {
            // Produces each point in braces, separated by single spaces.
            string s = "";
            for (int x = 0; x < points.Count; x++)
            {
                if (s != "")
                {
                    s += " ";
                }
                s += "{" + points[x].ToString() + "}";
            }

            return s;
        }

        /// <summary>
        /// Reset all members back to fresh
        /// </summary>
        public void Reset()
        {
            Tag = "";
            ID = 0;
            CalculateCenter = true;
            DistanceToggleable = true;
            HasBeenChecked = false;

            for (int c = 0; c < CollidedList.Length; c++)
            {
                CollidedList[c] = -1;
            }
            CollidedListCurrent = 0;

            points.Clear();
            edges.Clear();
            m_detectDistance = 0;
            m_detectXDistance = 0;
            m_detectYDistance = 0;
            m_enabled = true;

            m_pointCountMultiplier = 0;
            m_center = Vector2.Zero;
        }

        /// <summary>
        /// Copy the values of a polygon into this one
        /// </summary>
        public void Copy(Polygon _polygon)
        {
            // After Reset both lists are empty, so the loops below always take the append branch.
            Reset();

            for (int i = 0; i < _polygon.points.Count; i++)
            {
                if (i < points.Count)
                {
                    points[i] = _polygon.points[i];
                }
                else
                {
                    points.Add(_polygon.points[i]);
                }
            }

            for (int i = 0; i < _polygon.edges.Count; i++)
            {
                if (i < edges.Count)
                {
                    edges[i] = _polygon.edges[i];
                }
                else
                {
                    edges.Add(_polygon.edges[i]);
                }
            }

            m_detectDistance = _polygon.DetectDistance;
            m_detectXDistance = _polygon.DetectXDistance;
            m_detectYDistance = _polygon.DetectYDistance;
            // Reads the source's Center property, recomputed or cached by the source's own
            // CalculateCenter flag; this instance's flag is true after Reset, so its own Center is
            // recomputed on read.
            m_center = _polygon.Center;

            m_pointCountMultiplier = _polygon.m_pointCountMultiplier;
            // ID, Enabled and the other flags keep their reset values rather than the source's.
            Tag = _polygon.Tag;
        }

        public float DetectDistance
        {
            get { return m_detectDistance; }
        }

        public float DetectXDistance
        {
            get { return m_detectXDistance; }
        }

        public float DetectYDistance
        {
            get { return m_detectYDistance; }
        }

        public float RealDetectDistance
        {
            // Removes 625 of the 630 added in BuildEdgesOrdered, leaving the halved, floored value
            // plus 5; for the side-10 square, 55.
            get { return m_detectDistance - 625; }
        }
    }
}
