// Stand-in for the XNAnimation library (not served by any package registry): the skinned model,
// its skeleton, meshes and animation clips, as loaded by XNAnimation.SkinnedModelReader.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation.Effects;

namespace XNAnimation
{
    /// <summary>
    /// A skinned model: skeleton, animation clips by name and meshes.
    /// </summary>
    public class SkinnedModel
    {
        internal SkinnedModel(SkinnedModelBoneCollection bones, Dictionary<string, AnimationClip> clips,
            List<SkinnedModelMesh> meshes)
        {
            SkeletonBones = bones;
            AnimationClips = clips;
            Meshes = meshes;
        }

        /// <summary>
        /// The skeleton, parents before children.
        /// </summary>
        public SkinnedModelBoneCollection SkeletonBones { get; private set; }

        /// <summary>
        /// The animation clips by name; an unknown name throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// The meshes of the model.
        /// </summary>
        public List<SkinnedModelMesh> Meshes { get; private set; }
    }

    /// <summary>
    /// One bone of the skeleton.
    /// </summary>
    public class SkinnedModelBone
    {
        internal SkinnedModelBone(string name, int index, int parentIndex, Matrix bindPose,
            Matrix inverseBindPoseTransform)
        {
            Name = name;
            Index = index;
            ParentIndex = parentIndex;
            BindPose = new BonePose(bindPose);
            InverseBindPoseTransform = inverseBindPoseTransform;
        }

        internal string Name { get; private set; }

        /// <summary>
        /// Position of the bone in the skeleton.
        /// </summary>
        public int Index { get; private set; }

        internal int ParentIndex { get; private set; }

        /// <summary>
        /// The bone's rest pose relative to its parent.
        /// </summary>
        internal BonePose BindPose { get; private set; }

        /// <summary>
        /// Inverse of the bone's absolute bind pose.
        /// </summary>
        public Matrix InverseBindPoseTransform { get; private set; }
    }

    /// <summary>
    /// The bones of a skeleton, reached by index or by name.
    /// </summary>
    public class SkinnedModelBoneCollection
    {
        private SkinnedModelBone[] m_bones;

        internal SkinnedModelBoneCollection(SkinnedModelBone[] bones)
        {
            m_bones = bones;
        }

        /// <summary>
        /// Number of bones.
        /// </summary>
        public int Count
        {
            get { return m_bones.Length; }
        }

        /// <summary>
        /// The bone at an index.
        /// </summary>
        public SkinnedModelBone this[int index]
        {
            get { return m_bones[index]; }
        }

        /// <summary>
        /// The bone with a name; an unknown name throws KeyNotFoundException.
        /// </summary>
        public SkinnedModelBone this[string name]
        {
            get
            {
                foreach (SkinnedModelBone bone in m_bones)
                {
                    if (bone.Name == name)
                    {
                        return bone;
                    }
                }

                throw new KeyNotFoundException("No bone named " + name);
            }
        }
    }

    /// <summary>
    /// A named animation: per bone, keyframes of the bone's transform relative to its parent.
    /// </summary>
    public class AnimationClip
    {
        internal AnimationClip(string name, TimeSpan duration, AnimationChannel[] channels)
        {
            Name = name;
            Duration = duration;
            Channels = channels;
        }

        /// <summary>
        /// The clip's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The clip's length.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// One entry per skeleton bone; null where the clip does not move the bone.
        /// </summary>
        internal AnimationChannel[] Channels { get; private set; }
    }

    /// <summary>
    /// The keyframes of one bone in a clip, in time order.
    /// </summary>
    internal class AnimationChannel
    {
        private long[] m_times;
        private BonePose[] m_poses;

        public AnimationChannel(long[] times, BonePose[] poses)
        {
            m_times = times;
            m_poses = poses;
        }

        /// <summary>
        /// The pose at a time, interpolated between the keyframes around it.
        /// </summary>
        public BonePose Sample(long ticks)
        {
            int index = Array.BinarySearch(m_times, ticks);
            if (index >= 0)
            {
                return m_poses[index];
            }

            // ~index is the first keyframe after the time.
            int next = ~index;
            if (next == 0)
            {
                return m_poses[0];
            }
            if (next == m_times.Length)
            {
                return m_poses[next - 1];
            }

            float amount = (float)(ticks - m_times[next - 1]) / (m_times[next] - m_times[next - 1]);
            return BonePose.Lerp(m_poses[next - 1], m_poses[next], amount);
        }
    }

    /// <summary>
    /// A bone transform split into scale, rotation and translation so that it can be blended.
    /// </summary>
    internal struct BonePose
    {
        public Vector3 Scale;
        public Quaternion Rotation;
        public Vector3 Translation;

        public BonePose(Matrix transform)
        {
            transform.Decompose(out Scale, out Rotation, out Translation);
        }

        /// <summary>
        /// Blends two poses; amount 0 gives a, 1 gives b.
        /// </summary>
        public static BonePose Lerp(BonePose a, BonePose b, float amount)
        {
            BonePose result;
            result.Scale = Vector3.Lerp(a.Scale, b.Scale, amount);
            result.Rotation = Quaternion.Slerp(a.Rotation, b.Rotation, amount);
            result.Translation = Vector3.Lerp(a.Translation, b.Translation, amount);
            return result;
        }

        public Matrix ToMatrix()
        {
            return Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Translation);
        }
    }

    /// <summary>
    /// One mesh of a skinned model with its own effect.
    /// </summary>
    public class SkinnedModelMesh
    {
        /// <summary>
        /// Vertex layout: position, normal, texture coordinate, four bone indices, four weights.
        /// </summary>
        internal static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(32, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
            new VertexElement(36, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0));

        private VertexBuffer m_vertices;
        private IndexBuffer m_indices;

        internal SkinnedModelMesh(VertexBuffer vertices, IndexBuffer indices, SkinnedModelBasicEffect effect)
        {
            m_vertices = vertices;
            m_indices = indices;
            Effect = effect;
        }

        /// <summary>
        /// The effect the mesh is drawn with.
        /// </summary>
        public SkinnedModelBasicEffect Effect { get; private set; }

        /// <summary>
        /// Draws the mesh's triangles with its effect.
        /// </summary>
        public void Draw()
        {
            GraphicsDevice device = m_vertices.GraphicsDevice;
            device.SetVertexBuffer(m_vertices);
            device.Indices = m_indices;

            foreach (EffectPass pass in Effect.Prepare().CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_indices.IndexCount / 3);
            }
        }
    }
}
