// Stand-in for the console's avatar system (Microsoft.Xna.Framework.GamerServices, not in MonoGame):
// the avatar animation interface and the facial expression it gives.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// An animation of the avatar skeleton (AvatarRenderer.BoneCount bones).
    /// </summary>
    public interface IAvatarAnimation
    {
        /// <summary>
        /// Per bone, its transform relative to the bind pose at the current position.
        /// </summary>
        ReadOnlyCollection<Matrix> BoneTransforms { get; }

        TimeSpan CurrentPosition { get; set; }

        AvatarExpression Expression { get; }

        TimeSpan Length { get; }

        /// <summary>
        /// Moves the position on by elapsedAnimationTime, starting over at the end when loop is set.
        /// </summary>
        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }

    /// <summary>
    /// A facial expression: the shape index of each eye, eyebrow and the mouth.
    /// </summary>
    public struct AvatarExpression
    {
        public int LeftEye { get; set; }

        public int LeftEyebrow { get; set; }

        public int Mouth { get; set; }

        public int RightEye { get; set; }

        public int RightEyebrow { get; set; }
    }
}
