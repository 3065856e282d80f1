/*
 * A model effect that loads the nuke dust model and texture and sets its ambient and scale values
 * when it is built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class NukeDustFX : ModelFX
    {
        public NukeDustFX()
        {
            // All three ambient entries are white (1,1,1).
            m_ambients = new Vector3[3];
            m_ambients[0] = m_ambients[1] = m_ambients[2] = new Vector3(1);
            m_ambientTime = 0.7f;
            m_ambientLerp = 1;
            m_ambientIndex = 2;

            // Scale index 0 keeps its default of 0 and index 1 is 5.
            m_scales = new float[2];
            m_scales[1] = 5;
            m_scaleTime = 1;
            m_scaleLerp = 1;
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_nukeDust"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_strenghtenExplosionDust"));
        }
    }
}
