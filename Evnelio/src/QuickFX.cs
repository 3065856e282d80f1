/*
 * Sets up a ModelFX with three ambient values, two scale values, their times and starting indices,
 * and loads its model and texture through the game's content manager. Drawing turns off depth
 * testing around the base draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class QuickFX : ModelFX
    {
        public QuickFX()
        {
            m_ambients = new Vector3[]{new Vector3(0),
                                        new Vector3(1),
                                        new Vector3(0),};

            m_ambientTime = 0.3f;
            m_ambientLerp = 1;
            m_ambientIndex = 2;

            m_scales = new float[] { 0.7f, 0.7f };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1;
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_Quick"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_particle"));
        }

        public override void Draw()
        {
            // The device's own depth state is kept and put back after base.Draw, so later draws
            // test and write depth as before.
            DepthStencilState originalDSS = Global.Game.ScreenManager.GraphicsDevice.DepthStencilState;
            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            base.Draw();

            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = originalDSS;
        }
    }
}
