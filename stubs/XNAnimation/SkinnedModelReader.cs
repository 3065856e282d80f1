// Stand-in for the XNAnimation library (not served by any package registry): the content reader
// of SkinnedModel, reading the project's SkinnedModel .xnb format (see the project's content contracts).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation.Effects;

namespace XNAnimation
{
    /// <summary>
    /// Reads a SkinnedModel: bones, clips, then meshes whose buffers are made on the graphics device.
    /// </summary>
    public class SkinnedModelReader : ContentTypeReader<SkinnedModel>
    {
        protected override SkinnedModel Read(ContentReader input, SkinnedModel existingInstance)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider
                .GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphics.GraphicsDevice;

            SkinnedModelBone[] bones = new SkinnedModelBone[input.ReadInt32()];
            for (int i = 0; i < bones.Length; i++)
            {
                string name = input.ReadString();
                int parentIndex = input.ReadInt32();
                Matrix bindPose = input.ReadMatrix();
                bones[i] = new SkinnedModelBone(name, i, parentIndex, bindPose, input.ReadMatrix());
            }

            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = new TimeSpan(input.ReadInt64());
                AnimationChannel[] channels = new AnimationChannel[bones.Length];
                int channelCount = input.ReadInt32();
                for (int c = 0; c < channelCount; c++)
                {
                    int boneIndex = input.ReadInt32();
                    long[] times = new long[input.ReadInt32()];
                    BonePose[] poses = new BonePose[times.Length];
                    for (int k = 0; k < times.Length; k++)
                    {
                        times[k] = input.ReadInt64();
                        poses[k] = new BonePose(input.ReadMatrix());
                    }
                    channels[boneIndex] = new AnimationChannel(times, poses);
                }
                clips[name] = new AnimationClip(name, duration, channels);
            }

            List<SkinnedModelMesh> meshes = new List<SkinnedModelMesh>();
            int meshCount = input.ReadInt32();
            for (int i = 0; i < meshCount; i++)
            {
                input.ReadString(); // mesh name, not used

                // Each vertex is stored exactly as the vertex declaration lays it out (52 bytes).
                int vertexCount = input.ReadInt32();
                VertexBuffer vertices = new VertexBuffer(device, SkinnedModelMesh.VertexDeclaration, vertexCount, BufferUsage.WriteOnly);
                vertices.SetData(input.ReadBytes(vertexCount * SkinnedModelMesh.VertexDeclaration.VertexStride));

                int indexCount = input.ReadInt32();
                IndexBuffer indices = new IndexBuffer(device, IndexElementSize.SixteenBits, indexCount, BufferUsage.WriteOnly);
                indices.SetData(input.ReadBytes(indexCount * 2));

                meshes.Add(new SkinnedModelMesh(vertices, indices, new SkinnedModelBasicEffect(device)));
            }

            return new SkinnedModel(new SkinnedModelBoneCollection(bones), clips, meshes);
        }
    }
}
