/*
 * Wraps one avatar animation and, when Play is called, crossfades its pose toward a new animation
 * over a short fixed window before making the new one current. Update advances the running
 * animations and fills one bone array, either by copying the current pose or by blending each
 * bone's rotation and translation toward the target. BoneTransforms is a read-only view over that
 * same array, so callers see each new pose. CurrentPosition and Length follow the target while a
 * blend runs and the current animation otherwise; Expression always comes from the current
 * animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.ObjectModel;

namespace Evnelio
{
    /// <summary>
    /// An animation that can be used for custom avatar animations.
    /// Blends between two animations when the player changes between animations
    /// or idle animations.
    /// </summary>
    public class AvatarBlendedAnimation : IAvatarAnimation
    {
        /// <summary>
        /// Update writes into this array in place and never reassigns it, so the wrapper built in
        /// the constructor keeps showing the latest pose. Until the first Update it holds all-zero
        /// matrices.
        /// </summary>
        private Matrix[] avatarBones = new Matrix[AvatarRenderer.BoneCount];
        private ReadOnlyCollection<Matrix> boneTransforms;
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        // Used to read the expression from the current animation.
        private IAvatarAnimation currentAnimation;

        public AvatarExpression Expression
        {
            get { return currentAnimation.Expression; }
        }

        // The target animation we are blending to.
        private IAvatarAnimation targetAnimation;
        private TimeSpan blendCurrentTime;
        /// <summary>
        /// TimeSpan(days, hours, minutes, seconds, milliseconds), so each blend lasts 60 ms.
        /// </summary>
        private TimeSpan blendTotalTime = new TimeSpan(0, 0, 0, 0, 60);

        public AvatarBlendedAnimation(IAvatarAnimation startingAnimation)
        {
            currentAnimation = startingAnimation;
            boneTransforms = new ReadOnlyCollection<Matrix>(avatarBones);
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            // The current animation keeps advancing during a blend, so the pose being left behind
            // stays in motion.
            currentAnimation.Update(elapsedAnimationTime, loop);

            if (targetAnimation == null)
            {
                // CopyTo needs the source collection to fit in avatarBones, which is sized to
                // AvatarRenderer.BoneCount.
                currentAnimation.BoneTransforms.CopyTo(avatarBones, 0);
            }
            else
            {
                targetAnimation.Update(elapsedAnimationTime, loop);
                ReadOnlyCollection<Matrix> currentAvatarBones = currentAnimation.BoneTransforms;
                ReadOnlyCollection<Matrix> targetAvatarBones = targetAnimation.BoneTransforms;

                blendCurrentTime += elapsedAnimationTime;

                // Fraction of the blend done so far: 30 ms into the 60 ms window gives 0.5, and 72
                // ms gives 1.2, which the check below clamps.
                float blend = (float)(blendCurrentTime.TotalSeconds / blendTotalTime.TotalSeconds);
                // On completion the target becomes current, but the bone collections were read
                // before this swap, so this last frame is still built from both with blend 1,
                // giving the target pose exactly.
                if (blend >= 1)
                {
                    // The blend phase has ended.
                    currentAnimation = targetAnimation;
                    targetAnimation = null;
                    blend = 1;
                }

                // Both animations must supply at least avatarBones.Length transforms.
                for (int i = 0; i < avatarBones.Length; i++)
                {
                    // Get the interpolated values of each bone.
                    Quaternion currentRotation = Quaternion.CreateFromRotationMatrix(currentAvatarBones[i]);
                    Quaternion targetRotation = Quaternion.CreateFromRotationMatrix(targetAvatarBones[i]);
                    Quaternion blendRotation;
                    // Rotations are taken out as quaternions and spherically interpolated, which
                    // keeps them normalized where a plain matrix lerp would not.
                    Quaternion.Slerp(ref currentRotation, ref targetRotation, blend, out blendRotation);

                    Vector3 currentTranslation = currentAvatarBones[i].Translation;
                    Vector3 targetTranslation = targetAvatarBones[i].Translation;
                    Vector3 blendTranslation;
                    Vector3.Lerp(ref currentTranslation, ref targetTranslation, blend, out blendTranslation);

                    // The result is rebuilt from rotation and translation only, so any scale in
                    // the source matrices is dropped. Rotation is applied first, then translation.
                    avatarBones[i] = Matrix.CreateFromQuaternion(blendRotation) * Matrix.CreateTranslation(blendTranslation);
                }
            }
        }

        /// <summary>
        /// Starts a blend to the next animation.
        /// </summary>
        public void Play(IAvatarAnimation nextAnimation)
        {
            // A call during a blend drops the old target, and the new blend starts again from the
            // current animation rather than from the partly blended pose.
            targetAnimation = nextAnimation;
            // The next animation always starts from its beginning, and the blend timer starts
            // again from zero.
            targetAnimation.CurrentPosition = TimeSpan.Zero;
            blendCurrentTime = TimeSpan.Zero;
        }

        public TimeSpan CurrentPosition
        {
            get
            {
                if (targetAnimation != null)
                {
                    return targetAnimation.CurrentPosition;
                }

                return currentAnimation.CurrentPosition;
            }

            set
            {
                if (targetAnimation != null)
                {
                    targetAnimation.CurrentPosition = value;
                }
                else
                {
                    currentAnimation.CurrentPosition = value;
                }
            }
        }

        public TimeSpan Length
        {
            get
            {
                if (targetAnimation != null)
                {
                    return targetAnimation.Length;
                }

                return currentAnimation.Length;
            }

        }

        /// <summary>
        /// During a blend this is still the animation being blended away from.
        /// </summary>
        public IAvatarAnimation CurrentAnimation
        {
            get
            {
                return currentAnimation;
            }
        }
    }
}
