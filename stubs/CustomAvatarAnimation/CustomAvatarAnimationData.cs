// Stand-in for the CustomAvatarAnimation library (not served by any package registry): the
// avatar clip content, its keyframes and its content reader (the project's .xnb format, see the
// project's content contracts).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// One bone's transform from a given time on.
    /// </summary>
    public class Keyframe
    {
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }

        public TimeSpan Time { get; private set; }

        public Matrix Transform { get; private set; }
    }

    /// <summary>
    /// The facial expression from a given time on.
    /// </summary>
    public class ExpressionKeyframe
    {
        public ExpressionKeyframe(TimeSpan time, AvatarExpression expression)
        {
            Time = time;
            Expression = expression;
        }

        public TimeSpan Time { get; private set; }

        public AvatarExpression Expression { get; private set; }
    }

    /// <summary>
    /// A custom avatar clip as loaded from content; keyframes are in time order.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public CustomAvatarAnimationData(string name, TimeSpan length, List<Keyframe> keyframes,
            List<ExpressionKeyframe> expressionKeyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
            ExpressionKeyframes = expressionKeyframes;
        }

        public string Name { get; private set; }

        public TimeSpan Length { get; private set; }

        public List<Keyframe> Keyframes { get; private set; }

        public List<ExpressionKeyframe> ExpressionKeyframes { get; private set; }
    }

    /// <summary>
    /// Reads a CustomAvatarAnimationData.
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string name = input.ReadString();
            TimeSpan length = new TimeSpan(input.ReadInt64());

            List<Keyframe> keyframes = new List<Keyframe>();
            int keyframeCount = input.ReadInt32();
            for (int i = 0; i < keyframeCount; i++)
            {
                int bone = input.ReadInt32();
                TimeSpan time = new TimeSpan(input.ReadInt64());
                keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
            }

            List<ExpressionKeyframe> expressionKeyframes = new List<ExpressionKeyframe>();
            int expressionCount = input.ReadInt32();
            for (int i = 0; i < expressionCount; i++)
            {
                TimeSpan time = new TimeSpan(input.ReadInt64());
                AvatarExpression expression = new AvatarExpression();
                expression.LeftEye = input.ReadInt32();
                expression.LeftEyebrow = input.ReadInt32();
                expression.Mouth = input.ReadInt32();
                expression.RightEye = input.ReadInt32();
                expression.RightEyebrow = input.ReadInt32();
                expressionKeyframes.Add(new ExpressionKeyframe(time, expression));
            }

            return new CustomAvatarAnimationData(name, length, keyframes, expressionKeyframes);
        }
    }
}
