// Stand-in for the XNAnimation library (not served by any package registry): the skinned model
// effect, which hands the drawing on to MonoGame's built-in SkinnedEffect.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAnimation.Effects
{
    /// <summary>
    /// Lit, textured, skinned drawing of a SkinnedModelMesh.
    /// </summary>
    public class SkinnedModelBasicEffect
    {
        private SkinnedEffect m_effect;

        internal SkinnedModelBasicEffect(GraphicsDevice device)
        {
            m_effect = new SkinnedEffect(device);
            Material = new SkinnedModelMaterial();
        }

        public Matrix World
        {
            get { return m_effect.World; }
            set { m_effect.World = value; }
        }

        public Matrix View
        {
            get { return m_effect.View; }
            set { m_effect.View = value; }
        }

        public Matrix Projection
        {
            get { return m_effect.Projection; }
            set { m_effect.Projection = value; }
        }

        /// <summary>
        /// Skinning matrices, one per skeleton bone (at most SkinnedEffect.MaxBones).
        /// </summary>
        public Matrix[] Bones { get; set; }

        /// <summary>
        /// Surface colours.
        /// </summary>
        public SkinnedModelMaterial Material { get; private set; }

        public Vector3 AmbientLightColor
        {
            get { return m_effect.AmbientLightColor; }
            set { m_effect.AmbientLightColor = value; }
        }

        /// <summary>
        /// The colour texture.
        /// </summary>
        public Texture2D DiffuseMap
        {
            get { return m_effect.Texture; }
            set { m_effect.Texture = value; }
        }

        /// <summary>
        /// Hands the bones and material on to the SkinnedEffect and returns it for drawing.
        /// </summary>
        internal SkinnedEffect Prepare()
        {
            if (Bones != null)
            {
                m_effect.SetBoneTransforms(Bones);
            }
            m_effect.DiffuseColor = Material.DiffuseColor;
            return m_effect;
        }
    }

    /// <summary>
    /// The material of a SkinnedModelBasicEffect.
    /// </summary>
    public class SkinnedModelMaterial
    {
        /// <summary>
        /// Diffuse colour, white unless set.
        /// </summary>
        public Vector3 DiffuseColor { get; set; } = Vector3.One;
    }
}
