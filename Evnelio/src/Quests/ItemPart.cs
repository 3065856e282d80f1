/*
 * Quest item piece built from an XML description and a placement matrix: the constructor splits
 * the matrix into scale, rotation and position, adds the XML position offset and loads the first
 * mesh of the named model. On each Update, the current PartState picks a target rotation and speed
 * from the XML data, and UpdateRotation moves the displayed rotation from RotOffset toward that
 * target. Draw combines these pieces into one WorldViewProj matrix for the mesh's first effect.
 */
using XMLGameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Quests
{
    /// <summary>
    /// An item that't specifically for the quest model
    /// </summary>
    class ItemPart
    {
        protected XMLItemPart m_xmlItemPart;

        protected ModelMesh m_mesh;
        protected Effect m_effect;

        protected Vector3 m_position3d = Vector3.Zero;
        protected Vector3 m_currentRot = Vector3.Zero;
        protected Vector3 m_scale = Vector3.One;
        protected Matrix m_rotationMatrix;

        /// <summary>
        /// NONE is the default state, and in it Update leaves the rotation unchanged.
        /// </summary>
        public enum ItemPartState
        {
            BEFORE,
            DURING,
            COMPLETION,
            AFTER,
            NONE
        }

        protected ItemPartState m_partState = ItemPartState.NONE;

        /// <summary>
        /// Interpolation progress shared by every state and kept in 0–1; nothing here resets it on
        /// a state change, so once it reaches 1 a new PartState snaps straight to that state's
        /// target rotation.
        /// </summary>
        protected float m_moveLerp;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_xmlItemPart"></param>
        public ItemPart(XMLItemPart _xmlItemPart, ItemPartState _state, Matrix _transform)
        {
            m_xmlItemPart = _xmlItemPart;
            m_partState = _state;

            Quaternion rot;
            // Decompose writes straight into the scale and position fields; the rotation comes out
            // as a quaternion and is kept as a matrix for Draw.
            _transform.Decompose(out m_scale, out rot, out m_position3d);

            m_rotationMatrix = Matrix.CreateFromQuaternion(rot);

            m_position3d += m_xmlItemPart.PosOffset;
            // The starting rotation equals the lerp origin used in UpdateRotation, so progress 0
            // shows the XML rest pose.
            m_currentRot = m_xmlItemPart.RotOffset;

            // Only the first mesh of the model and that mesh's first effect are used.
            m_mesh = Global.ScreenManager.Game.Content.Load<Model>("Models/Items/" + m_xmlItemPart.Model).Meshes[0];
            m_effect = m_mesh.Effects[0];
        }

        /// <summary>
        /// Update
        /// </summary>
        public void Update()
        {
            switch (m_partState)
            {
                case ItemPartState.BEFORE:
                    UpdateRotation(m_xmlItemPart.BeforeQuestMove, m_xmlItemPart.BeforeQuestSpeed);
                    break;
                case ItemPartState.DURING:
                    UpdateRotation(m_xmlItemPart.DuringQuestMove, m_xmlItemPart.DuringQuestSpeed);
                    break;
                case ItemPartState.COMPLETION:
                    UpdateRotation(m_xmlItemPart.CompletionQuestMove, m_xmlItemPart.CompletionQuestSpeed);
                    break;
                case ItemPartState.AFTER:
                    UpdateRotation(m_xmlItemPart.AfterQuestMove, m_xmlItemPart.AfterQuestSpeed);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Update movement
        /// </summary>
        /// <param name="_vec"></param>
        /// <param name="_speed"></param>
        protected void UpdateMovement(Vector3 _vec, float _speed)
        {

        }

        /// <summary>
        /// Update Rotation
        /// </summary>
        /// <param name="_vec"></param>
        /// <param name="_speed"></param>
        protected void UpdateRotation(Vector3 _vec, float _speed)
        {
            // Example: with speed 0.5 and a DeltaTime of 0.1 per frame, progress grows by 0.05 per
            // frame and reaches the target after 20 frames; a negative speed moves it back toward
            // 0.
            m_moveLerp += Global.Game.DeltaTime * _speed;
            m_moveLerp = MathHelper.Clamp(m_moveLerp, 0, 1);

            m_currentRot = Vector3.Lerp(m_xmlItemPart.RotOffset, _vec, m_moveLerp);
        }

        /// <summary>
        /// Draw
        /// </summary>
        public void Draw()
        {
            // The rotation vector's X, Y and Z are used as yaw, pitch and roll, and the item's
            // effect must expose parameters named WorldViewProj and DiffuseColor.
            m_effect.Parameters["WorldViewProj"].SetValue(
                Global.Game.World * 
                Matrix.CreateScale(m_scale) * m_rotationMatrix * Matrix.CreateFromYawPitchRoll(m_currentRot.X, m_currentRot.Y, m_currentRot.Z) * 
                Matrix.CreateTranslation(m_position3d) * Global.Game.ViewProj);
            m_effect.Parameters["DiffuseColor"].SetValue(Vector4.One); 
            m_mesh.Draw();
        }

        //
        // Summary:
        //     Gets or sets the mesh.
        public ModelMesh Mesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }

        //
        // Summary:
        //     Gets or sets the effect.
        public Effect Effect
        {
            get { return m_effect; }
            set { m_effect = value; }
        }

        /// <summary>
        /// XMLPart
        /// </summary>
        public XMLItemPart XMLPart
        {
            get { return m_xmlItemPart; }
        }

        public ItemPartState PartState
        {
            get { return m_partState; }
            set { m_partState = value; }
        }

    }
}
