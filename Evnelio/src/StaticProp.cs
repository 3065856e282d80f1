/*
 * Represents one piece of level geometry with its mesh, effect, world transform and a world-space
 * bounding sphere used for frustum culling. Init must run once after construction to classify the
 * prop by its mesh name and build the sphere. Update then sets m_drawable each frame from a
 * frustum test and counts visible props in Global.Game.NumPropsDrawn, and Draw renders only when
 * that flag is set. Draw(ModelMesh) runs its own frustum test instead of using Update's result.
 * Both draw paths render on their first call even if the prop is culled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class StaticProp
    {
        protected ModelMesh m_mesh;
        protected Effect m_effect;
        protected string m_textureName;
        protected Matrix m_transform;
        protected BoundingSphere m_boundingSphere;
        protected bool m_drawable;
        /// <summary>
        /// Cleared for sky meshes so they are never culled.
        /// </summary>
        protected bool m_checkSphere = true;
        /// <summary>
        /// Lets the first Draw render even when the prop is outside the frustum; either Draw clears
        /// it after rendering.
        /// </summary>
        protected bool m_firstFrame = true;

        public int ID;
        /// <summary>
        /// 0 unless Init finds "tra_" (1) or "add_" (2) in the mesh name.
        /// </summary>
        public int Type;

        public StaticProp(Matrix _transform)
        {
            m_transform = _transform;
        }

        public void Init(ModelMesh _mesh)
        {
            // "tra_" is checked first, so a name containing both substrings gets 1.
            if(_mesh.Name.Contains("tra_"))
            {
                Type = 1;
            }
            else if(_mesh.Name.Contains("add_"))
            {
                Type = 2;
            }

            // Applies the global World matrix to the stored transform, so Init must run only once
            // per prop or World is applied twice.
            m_transform *= Global.Game.World;
            Vector3 scale, translation;
            Quaternion rotation;
            // Splits the transform into scale, rotation and translation and rebuilds it, giving
            // the matrix that moves the mesh's local sphere into world space.
            m_transform.Decompose(out scale, out rotation, out translation);
            Matrix xform = Matrix.CreateScale(scale) *
                                Matrix.CreateFromQuaternion(rotation) *
                                Matrix.CreateTranslation(translation);

            m_boundingSphere = _mesh.BoundingSphere;
            m_boundingSphere.Center = Vector3.Transform(m_boundingSphere.Center, xform);
            // Only the X scale enlarges the radius; for example, radius 2 with scale (3,1,1)
            // becomes 6.
            m_boundingSphere.Radius *= scale.X;

            if(_mesh.Name.Contains("stairs"))
            {
                // Stair meshes get a doubled radius, so they are culled less readily.
                m_boundingSphere.Radius *= 2f;
            }

            if(_mesh.Name.Contains("sky"))
            {
                m_checkSphere = false;
            }
        }


        public virtual void Update(GameTime gameTime)
        {
            // Reset every frame so the flag never carries over from a previous view.
            m_drawable = false;

            if(m_checkSphere)
            {
                Global.Game.Frustum.Intersects(ref m_boundingSphere, out m_drawable);
                if (m_drawable)
                {
                    Global.Game.NumPropsDrawn++;
                }
            }
            else
            {
                // Props that skip the frustum test always draw but are not added to NumPropsDrawn.
                m_drawable = true;
            }
            
        }

        public virtual void Draw()
        {
            if (m_mesh != null)
            {
                if (m_drawable || m_firstFrame)
                {
                    // m_effect must be set whenever m_mesh is; these parameters are written to it
                    // before the mesh is drawn.
                    m_effect.Parameters["WorldViewProj"].SetValue(m_transform * Global.Game.ViewProj);
                    m_effect.Parameters["DiffuseColor"].SetValue(Vector4.One);
                    m_mesh.Draw();
                    m_firstFrame = false;
                }
            }
        }

        public virtual void Draw(ModelMesh _mesh)
        {
            // Tests the frustum directly, so this overload does not depend on Update having run
            // this frame.
            bool drawThis = false;
            if(m_checkSphere)
            {
                Global.Game.Frustum.Intersects(ref m_boundingSphere, out drawThis);
            }
            else
            {
                drawThis = true;
            }

            if (_mesh != null)
            {
                if (drawThis || m_firstFrame)
                {
                    // Only the mesh's first effect receives the parameters.
                    _mesh.Effects[0].Parameters["WorldViewProj"].SetValue(m_transform * Global.Game.ViewProj);
                    _mesh.Effects[0].Parameters["DiffuseColor"].SetValue(Vector4.One);
                    _mesh.Draw();
                    m_firstFrame = false;
                }
            }
        }

        #region Properties

        public ModelMesh Mesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }

        public string TextureName
        {
            get { return m_textureName; }
            set { m_textureName = value; }
        }

        public Effect Effect
        {
            get { return m_effect; }
            set { m_effect = value; }
        }

        public Matrix Transform
        {
            get { return m_transform; }
            set { m_transform = value; }
        }

        public bool Drawable
        {
            get { return m_drawable; }
        }

        public bool IsFirstFrame
        {
            get { return m_firstFrame; }
        }
        #endregion
    }
}
