// Stand-in for the XNAnimation library (not served by any package registry): the animation
// controller that plays a SkinnedModel's clips and gives the skinning matrices.
using System;
using Microsoft.Xna.Framework;

namespace XNAnimation.Controllers
{
    /// <summary>
    /// Direction in which a clip's time runs.
    /// </summary>
    public enum PlaybackMode
    {
        Forward,
        Backward
    }

    /// <summary>
    /// Plays one clip on a skeleton at a time, optionally cross-fading from the previous pose.
    /// </summary>
    public class AnimationController
    {
        private SkinnedModelBoneCollection m_bones;
        private BonePose[] m_pose;
        private BonePose[] m_fadeFrom;
        private TimeSpan m_fadeDuration;
        private TimeSpan m_fadeTime;
        private Matrix[] m_absolute;
        private Matrix[] m_skinned;

        /// <summary>
        /// Creates a controller that holds the skeleton in its bind pose until a clip plays.
        /// </summary>
        public AnimationController(SkinnedModelBoneCollection bones)
        {
            m_bones = bones;
            m_pose = new BonePose[bones.Count];
            m_absolute = new Matrix[bones.Count];
            m_skinned = new Matrix[bones.Count];
            for (int i = 0; i < bones.Count; i++)
            {
                m_pose[i] = bones[i].BindPose;
            }

            Speed = 1;
            LoopEnabled = true;
            PlaybackMode = PlaybackMode.Forward;
            UpdateBones(Matrix.Identity);
        }

        /// <summary>
        /// The clip playing, null before the first one.
        /// </summary>
        public AnimationClip AnimationClip { get; private set; }

        /// <summary>
        /// Position in the clip, from zero to its duration.
        /// </summary>
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// Rate of the clip's time; 1 is normal speed.
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// Whether the clip starts over at its end; otherwise it stops there and HasFinished is set.
        /// </summary>
        public bool LoopEnabled { get; set; }

        public PlaybackMode PlaybackMode { get; set; }

        /// <summary>
        /// True once a non-looping clip has reached its end (its start when playing backward).
        /// </summary>
        public bool HasFinished { get; private set; }

        /// <summary>
        /// Per bone: inverse bind pose times the bone's absolute transform at the current time.
        /// </summary>
        public Matrix[] SkinnedBoneTransforms
        {
            get { return m_skinned; }
        }

        /// <summary>
        /// Starts a clip from its beginning, with no blend.
        /// </summary>
        public void PlayClip(AnimationClip clip)
        {
            AnimationClip = clip;
            Time = TimeSpan.Zero;
            HasFinished = false;
            m_fadeFrom = null;
        }

        /// <summary>
        /// Starts a clip from its beginning, blending from the current pose over fadeTime.
        /// </summary>
        public void CrossFade(AnimationClip clip, TimeSpan fadeTime)
        {
            PlayClip(clip);
            if (fadeTime > TimeSpan.Zero)
            {
                m_fadeFrom = (BonePose[])m_pose.Clone();
                m_fadeDuration = fadeTime;
                m_fadeTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Advances the clip by elapsedTime times Speed and poses the skeleton under parent.
        /// </summary>
        public void Update(TimeSpan elapsedTime, Matrix parent)
        {
            if (AnimationClip != null)
            {
                AdvanceTime(elapsedTime);

                for (int i = 0; i < m_pose.Length; i++)
                {
                    AnimationChannel channel = AnimationClip.Channels[i];
                    m_pose[i] = channel != null ? channel.Sample(Time.Ticks) : m_bones[i].BindPose;
                }
            }

            if (m_fadeFrom != null)
            {
                m_fadeTime += elapsedTime;
                float amount = (float)(m_fadeTime.TotalSeconds / m_fadeDuration.TotalSeconds);
                if (amount >= 1)
                {
                    m_fadeFrom = null;
                }
                else
                {
                    for (int i = 0; i < m_pose.Length; i++)
                    {
                        m_pose[i] = BonePose.Lerp(m_fadeFrom[i], m_pose[i], amount);
                    }
                }
            }

            UpdateBones(parent);
        }

        /// <summary>
        /// Moves Time in the playback direction, looping or stopping at the clip's ends.
        /// </summary>
        private void AdvanceTime(TimeSpan elapsedTime)
        {
            long step = (long)(elapsedTime.Ticks * Speed);
            if (PlaybackMode == PlaybackMode.Backward)
            {
                step = -step;
            }
            if (step == 0)
            {
                return;
            }

            long duration = AnimationClip.Duration.Ticks;
            long ticks = Time.Ticks + step;
            bool pastEnd = step > 0 ? ticks >= duration : ticks <= 0;
            if (pastEnd && LoopEnabled)
            {
                ticks = duration > 0 ? ((ticks % duration) + duration) % duration : 0;
            }
            else if (pastEnd)
            {
                ticks = step > 0 ? duration : 0;
                HasFinished = true;
            }
            Time = new TimeSpan(ticks);
        }

        /// <summary>
        /// Builds the absolute and skinning matrices from the local pose, parents first.
        /// </summary>
        private void UpdateBones(Matrix parent)
        {
            for (int i = 0; i < m_pose.Length; i++)
            {
                int parentIndex = m_bones[i].ParentIndex;
                m_absolute[i] = m_pose[i].ToMatrix() * (parentIndex < 0 ? parent : m_absolute[parentIndex]);
                m_skinned[i] = m_bones[i].InverseBindPoseTransform * m_absolute[i];
            }
        }
    }
}
