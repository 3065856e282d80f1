/*
 * Sets up a ModelFX on the dash model with a spiral texture. It uses four ambient levels falling
 * from 1 to 0, four scales rising from 1.1 to 2.2, and a rotation speed of -1 about Z.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class ReturnCancelFX : ModelFX
    {
        public ReturnCancelFX()
            : base()
        {
            m_ambients = new Vector3[] { 
                new Vector3(1f),
                new Vector3(0.3f),
                new Vector3(0.15f),
                new Vector3(0f)
            };
            m_ambientTime = .6f;
            m_ambientLerp = 1f;
            m_ambientIndex = 1;

            m_scales = new float[] { 1.1f, 1.8f, 2f, 2.2f };
            m_scaleTime = .7f;
            m_scaleLerp = 1f;
            m_scaleIndex = 1;
            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordTimeSpellDash"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_timeSpiralFX"));

            m_rotationSpeed = new Vector3(0, 0, -1);
        }
    }
}
