/*
 * Configures a ModelFX with the time-spiral model and texture. It supplies four ambient values
 * (black, white, white, black), scales of 1 and 1.3, and a spin of -3 about Z. Its Draw turns off
 * depth testing, so the effect is not hidden by geometry already drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class TimeEndFX : ModelFX
    {
        public TimeEndFX()
        {
            m_ambients = new Vector3[]{new Vector3(0),
                                        new Vector3(1),
                                        new Vector3(1),
                                        new Vector3(0)};

            m_ambientTime = 0.9f;
            m_ambientLerp = 1;
            m_ambientIndex = 3;

            m_scales = new float[] { 1 ,1.3f};
            m_scaleTime = 1f;
            m_scaleLerp = 1;
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordTimeSpellDash"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_timeSpiralFX"));

            m_rotationSpeed = new Vector3(0, 0, -3);
        }

        public override void Draw()
        {
            // The previous depth-stencil state is saved and restored after drawing, so later draws
            // keep their depth settings.
            DepthStencilState originalDSS = Global.Game.ScreenManager.GraphicsDevice.DepthStencilState;
            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            base.Draw();

            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = originalDSS;
        }
    }
}
