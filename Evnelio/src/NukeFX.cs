/*
 * Configures a ModelFX with the nuke model and texture. It supplies an ambient list that rises
 * from black to full white and steps back down to black, two scale values of 4.5 and 6, and a spin
 * of 5 about X. It also sets the starting index, lerp and time values for the ambient and scale
 * lists before loading the assets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class NukeFX : ModelFX
    {
        public NukeFX()
        {
            m_ambients = new Vector3[]{new Vector3(0),
                                        new Vector3(0.5f, 0.5f, 0.5f),
                                        new Vector3(1, 1, 1),
                                        new Vector3(0.7f, 0.7f, 0.7f),
                                        new Vector3(0.5f, 0.5f, 0.5f),
                                        new Vector3(0.3f, 0.3f, 0.3f),
                                        new Vector3(0)};

            m_ambientTime = 0.7f;
            m_ambientLerp = 1;
            m_ambientIndex = 3;

            m_scales = new float[] { 4.5f,6};
            m_scaleTime = 1.5f;
            m_scaleLerp = 1;
            m_scaleIndex = 1;

            m_rotationSpeed = new Vector3(5, 0, 0);

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_nuke"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_strenghtenExplosion"));
        }
    }
}
