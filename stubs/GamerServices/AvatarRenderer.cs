// Stand-in for the console's avatar system (Microsoft.Xna.Framework.GamerServices, not in MonoGame):
// the avatar renderer. The console's avatar models are not rebuilt, so it draws nothing; it holds the
// skeleton the game walks (identity bind poses, every bone a child of bone 0).
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Loading state of an AvatarRenderer.
    /// </summary>
    public enum AvatarRendererState
    {
        Ready
    }

    /// <summary>
    /// Draws an avatar (here: nothing) with an animation.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        /// <summary>
        /// Number of bones in the avatar skeleton.
        /// </summary>
        public const int BoneCount = 71;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
            Matrix[] bindPose = new Matrix[BoneCount];
            int[] parentBones = new int[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                bindPose[i] = Matrix.Identity;
                parentBones[i] = i == 0 ? -1 : 0;
            }
            BindPose = new ReadOnlyCollection<Matrix>(bindPose);
            ParentBones = new ReadOnlyCollection<int>(parentBones);
            State = AvatarRendererState.Ready;
        }

        /// <summary>
        /// Per bone, its rest transform relative to its parent.
        /// </summary>
        public ReadOnlyCollection<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Per bone, the index of its parent, -1 for the root.
        /// </summary>
        public ReadOnlyCollection<int> ParentBones { get; private set; }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        /// <summary>
        /// Ready from the start: there is nothing to load.
        /// </summary>
        public AvatarRendererState State { get; private set; }

        /// <summary>
        /// Draws nothing: the console's avatar models are not available.
        /// </summary>
        public void Draw(IAvatarAnimation animation)
        {
        }

        /// <summary>
        /// Holds no resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
