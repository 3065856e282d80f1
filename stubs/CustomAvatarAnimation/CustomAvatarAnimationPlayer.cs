// Stand-in for the CustomAvatarAnimation library (not served by any package registry): plays a
// custom avatar clip as an IAvatarAnimation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays keyframes in time order: each bone holds the transform of its latest keyframe at or
    /// before the current position, and the expression is the latest expression keyframe's.
    /// </summary>
    public class CustomAvatarAnimationPlayer : IAvatarAnimation
    {
        private TimeSpan m_length;
        private TimeSpan m_position;
        private IList<Keyframe> m_keyframes;
        private IList<ExpressionKeyframe> m_expressionKeyframes;
        private int m_nextKeyframe;
        private Matrix[] m_bones = new Matrix[AvatarRenderer.BoneCount];
        private ReadOnlyCollection<Matrix> m_boneTransforms;
        private AvatarExpression m_expression;

        /// <summary>
        /// Starts at position zero; the clip's name is not needed for playing.
        /// </summary>
        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes,
            IList<ExpressionKeyframe> expressionKeyframes)
        {
            m_length = length;
            m_keyframes = keyframes;
            m_expressionKeyframes = expressionKeyframes;
            m_boneTransforms = new ReadOnlyCollection<Matrix>(m_bones);
            CurrentPosition = TimeSpan.Zero;
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return m_boneTransforms; }
        }

        /// <summary>
        /// Position in the clip; setting it poses the bones for that time.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get
            {
                return m_position;
            }
            set
            {
                // Going back replays the keyframes from the start.
                if (value < m_position || m_nextKeyframe == 0)
                {
                    for (int i = 0; i < m_bones.Length; i++)
                    {
                        m_bones[i] = Matrix.Identity;
                    }
                    m_nextKeyframe = 0;
                }
                m_position = value;

                while (m_nextKeyframe < m_keyframes.Count && m_keyframes[m_nextKeyframe].Time <= m_position)
                {
                    Keyframe keyframe = m_keyframes[m_nextKeyframe];
                    m_bones[keyframe.Bone] = keyframe.Transform;
                    m_nextKeyframe++;
                }

                m_expression = new AvatarExpression();
                foreach (ExpressionKeyframe keyframe in m_expressionKeyframes)
                {
                    if (keyframe.Time > m_position)
                    {
                        break;
                    }
                    m_expression = keyframe.Expression;
                }
            }
        }

        public AvatarExpression Expression
        {
            get { return m_expression; }
        }

        public TimeSpan Length
        {
            get { return m_length; }
        }

        /// <summary>
        /// Moves the position on; past Length it wraps when loop is set, else it stays at Length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = m_position + elapsedAnimationTime;
            if (position >= m_length)
            {
                position = loop && m_length > TimeSpan.Zero
                    ? TimeSpan.FromTicks(position.Ticks % m_length.Ticks)
                    : m_length;
            }
            CurrentPosition = position;
        }
    }
}
