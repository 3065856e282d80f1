/*
 * A mutable integer 2D vector. Its constructors truncate float input toward zero, and its length,
 * normalize, scale and dot helpers all use integer arithmetic. As a class, Normalize and Reverse
 * change the one instance every reference points to.
 */
using System;
using Microsoft.Xna.Framework;

namespace Evnelio
{
    public class Vector2Int
    {
        public int X;
        public int Y;

        public Vector2Int()
        {
            X = 0;
            Y = 0;
        }

        public Vector2Int(int _x , int _y)
        {
            X = _x;
            Y = _y;
        }

        /// <summary>
        /// Casting truncates toward zero: (2.7, -2.7) becomes (2, -2).
        /// </summary>
        public Vector2Int(float _x , float _y)
        {
            X = (int)_x;
            Y = (int)_y;
        }

        public Vector2Int(Vector2 _vector)
        {
            X = (int)_vector.X;
            Y = (int)_vector.Y;
        }

        #region Properties

        public int Length()
        {
            // The square root is truncated: (1, 1) gives 1.41, which is returned as 1.
            int tempRes = (int)Math.Sqrt(X * X + Y * Y);
            if (tempRes < 0)
                tempRes = -tempRes;
            return tempRes;
        }

        public int LengthSquared()
        {
            int tempRes =  X * X + Y * Y;
            if (tempRes < 0)
                tempRes = -tempRes;
            return tempRes;
        }

        /// <summary>
        /// Updates the vector to it's unit vector.
        /// </summary>
        public void Normalize()
        {
            int length = Length();
            if (length != 0)
            {
                // Integer division keeps only whole parts: (0, 7) has length 7 and becomes (0, 1).
                X /= length;
                Y /= length;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Multiplies the vector by a scalar and returns the result.
        /// </summary>
        public static Vector2Int operator *(Vector2Int value1, int value2)
        {
            // Builds a new vector and leaves value1 unchanged.
            return new Vector2Int(value1.X*value2, value1.Y*value2);
        }

        /// <summary>
        /// Returns the dot product of the two vectors.
        /// </summary>
        public static void Dot(ref Vector2Int _point , ref Vector2Int _axis, out int _result)
        {
            _result = (_point.X * _axis.X) + (_point.Y * _axis.Y);
        }

        public void Reverse()
        {
            X = -X;
            Y = -Y;
        }

        #endregion
    }
}
