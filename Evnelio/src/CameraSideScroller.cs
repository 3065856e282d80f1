/*
 * Eases a camera toward a point offset above and along Z from a target, and its look-at point
 * toward a smoothed look target, using lerps scaled by frame time. Update must run each frame
 * before GetView reads the result. GetToWantedPosition snaps the position to the last goal that
 * Update set.
 */
using Microsoft.Xna.Framework;
using System;

namespace Evnelio
{
    class CameraSideScroller
    {
        private const float LOOK_AT_SPEED = 0.08f;

        private Vector3 m_position = Vector3.Zero;
        private Vector3 m_targetPosition;
        private Vector3 m_lookAt = Vector3.Zero;
        private Vector3 m_targetLookAt;

        private Vector3[] m_targets = new Vector3[5];
        private int m_currentTarget;

        private const float OFFSET_Y = 2.5f;
        private const float OFFSET_Z = 22f;

        public CameraSideScroller()
        {
        }

        public void Update(Vector3 _target, Vector3 _lookAtTarget)        
        {
            m_targetPosition = _target + new Vector3(0, OFFSET_Y, OFFSET_Z);
            // The factor is 3.875 times the frame delta, so each call closes that share of the
            // gap; a delta above about 0.26 pushes the factor past 1 and the camera overshoots.
            m_position = Vector3.Lerp(m_position, m_targetPosition, 3.875f * Global.Game.DeltaTime);

            // Ring buffer of the last five look targets, averaged below; it starts as zero
            // vectors, so the first four averages are pulled toward the origin.
            m_targets[m_currentTarget] = _lookAtTarget + new Vector3(0, OFFSET_Y, 0f);
            m_currentTarget++;
            if (m_currentTarget >= m_targets.Length)
                m_currentTarget = 0;
            Vector3 tot = Vector3.Zero;
            for (int i = 0; i < m_targets.Length; i++)
            {
                tot += m_targets[i];
            }
            tot /= m_targets.Length;
            m_targetLookAt = tot;

            m_lookAt.X = MathHelper.Lerp(m_lookAt.X, m_targetLookAt.X, 2.875f * Global.Game.DeltaTime);

            float yInc = 5.125f;
            // The Y rate grows with the vertical gap: a gap of 4 gives 5.125 + 2.5 × 0.5 = 6.375,
            // and because MathHelper.Lerp does not clamp, gaps beyond 8 push it past 7.625.
            yInc = MathHelper.Lerp(yInc, 7.625f, Math.Abs(m_targetLookAt.Y - m_lookAt.Y) / 8f);
            m_lookAt.Y = MathHelper.Lerp(m_lookAt.Y, m_targetLookAt.Y, yInc * Global.Game.DeltaTime);
        }
        public Matrix GetView()
        {
            return Matrix.CreateLookAt(m_position, m_lookAt, Vector3.Up);
        }
        public Vector3 Position { get { return m_position; } set { m_position = value; } }
        public void GetToWantedPosition() { m_position = m_targetPosition; }
    }
}
