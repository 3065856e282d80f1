/*
 * Renders a sword model effect and chooses at construction whether it belongs to the separate
 * sword viewer or the main game. Draw then uses that choice to pick the world, view and projection
 * matrices.
 */
#region Using Statements


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Evnelio
{
  class TimeSword : ModelFX
  {
    public bool Viewer = false;
    protected Quaternion m_rotationQuaternion;

    /// <summary>
    /// Constructor
    /// </summary>
    public TimeSword()
    {
      m_ambients = new Vector3[] { new Vector3(0.9f), new Vector3(1f), Vector3.Zero };
      m_ambientTime = 0.2f;
      m_ambientLerp = 1f;
      // An index of 2 with the lerp at 1 means the effect starts on the last ambient entry, which
      // is zero.
      m_ambientIndex = 2;

      // Both scale entries are 1.2, so the scale stays constant.
      m_scales = new float[] { 1.2f, 1.2f };
      m_scaleTime = 0.3f;
      m_scaleLerp = 1f;
      m_scaleIndex = 1;

      // When a sword viewer exists, content is loaded through its content manager, and Viewer is
      // set so that Draw uses its camera.
      if (Global.SwordViewer != null)
      {
        Viewer = true;

        LoadModel(Global.SwordViewer.Content.Load<Model>
          ("Models/Effects/fx_swordTimeSpell"));
        LoadTexture(Global.SwordViewer.Content.Load <Texture2D>
          ("Textures/Effects/tex_SwordTimeSpell"));
      }
      else
      {
        LoadModel(Global.ScreenManager.Game.Content.Load<Model>
          ("Models/Effects/fx_swordTimeSpell"));
        LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>
          ("Textures/Effects/tex_SwordTimeSpell"));
      }
    }

    /// <summary>
    /// Draws the time sword effect
    /// </summary>
    public override void Draw()
    {
      if (m_visible)
      {
        foreach (ModelMesh mesh in m_model.Meshes)
        {
          foreach (BasicEffect effect in mesh.Effects)
          {
            effect.LightingEnabled = true;

            // Calculate rotation matrix
            m_rotationMatrix =
              Matrix.CreateFromQuaternion(m_rotationQuaternion);

            // Choose matrix view arrangements

            if (!Viewer)
            {
              // Reading left to right, the game world matrix is applied first, then the scale and
              // the quaternion rotation, then a further 1.5708 radian (about 90 degree) turn
              // around the rotated Right axis, and finally the translation.
              effect.World =
                Global.Game.World *
                Matrix.CreateScale(m_effectScale) * m_rotationMatrix *
                Matrix.CreateFromAxisAngle(m_rotationMatrix.Right,
                1.5708f) * Matrix.CreateTranslation(m_position);

              effect.View = Global.Game.View;
              effect.Projection = Global.Game.Projection;
            }
            else
            {
              effect.World =
              Global.SwordViewer.World *
              Matrix.CreateScale(m_effectScale) * m_rotationMatrix *
              Matrix.CreateFromAxisAngle(m_rotationMatrix.Right,
              1.5708f) * Matrix.CreateTranslation(m_position);

              effect.View = Global.SwordViewer.View;
              effect.Projection = Global.SwordViewer.Projection;
            }
            
            effect.Texture = m_texture;
            effect.DiffuseColor = m_effectDiffuse;
            // The ambient value is used as emissive color, so the model glows by that amount
            // whatever the lighting.
            effect.EmissiveColor = m_effectAmbient;
          }

          mesh.Draw();
        }
      }
    }
    #region Accessor methods

    /// <summary>
    /// Draw rebuilds the rotation matrix from this quaternion for every effect, so a new value
    /// shows on the next draw.
    /// </summary>
    public Quaternion RotationQuaternion
    {
      get { return m_rotationQuaternion; }
      set { m_rotationQuaternion = value; }
    }

    public float AmbientTime
    {
      get { return m_ambientTime; }
      set { m_ambientTime = value; }
    }

    #endregion

  }
}
