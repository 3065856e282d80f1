/*
 * Sets up a purple spinning model effect. The constructor fills the ModelFX base with
 * ambient-color and scale tables, their timings and starting indices, a model, a texture and a
 * spin of -3 about Z. Draw then renders it with depth testing turned off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class PhasingFlyFX : ModelFX
    {
        public PhasingFlyFX()
            : base()
        {
            //X Enemy time debuff colors
            m_ambients = new Vector3[]{new Vector3(0.0f,0,0), //alpha
                                        new Vector3(1,1,1),
                                        new Vector3(0.75f,0.75f,0.75f),
                                        new Vector3(0.5f,0.5f,0.5f),
                                        new Vector3(0.25f,0.25f,0.25f),
                                        new Vector3(0.0f,0,0)};

            m_ambientTime   = 1.2f;
            m_ambientLerp   = 1.0f;
            // Ambient cycling starts at entry 3 of the six colors, the mid grey 0.5.
            m_ambientIndex  = 3;

            m_scales = new float[] { 0.5f, 1.0f, 1.1f, 1.2f, 1.3f };
            m_scaleTime = 1.5f;
            m_scaleLerp = 1.0f;
            // Scale cycling starts at entry 1 of the five scales, 1.0.
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordTimeSpellDash"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_timeSpiralPurpleFX"));
            
            m_rotationSpeed = new Vector3(0, 0, -3);
        }

        public override void Draw()
        {
            // Disable depth test
            DepthStencilState originalState = Global.Game.ScreenManager.GraphicsDevice.DepthStencilState;

            // With depth testing off, level geometry cannot hide the effect. The previous state is
            // restored afterwards so that later draws keep their own depth setting.
            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            base.Draw();

            // Reset the original
            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = originalState;
        }
    }
}
