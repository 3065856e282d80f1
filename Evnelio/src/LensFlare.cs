/*
 * Short-lived model effects built on ModelFX. Each constructor only fills keyframe tracks and
 * loads assets. The Draw overrides turn depth testing off around the base draw, so the effect
 * renders over scene geometry, then restore the earlier depth state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlare : ModelFX
    {
        #region Constructor
        public LensFlare()
        {
            // Emissive brightness fades 0 to 1 to 0. Each of the two segments lasts 1.0 / 3
            // seconds, because ModelFX divides the time by the value count. Index 2 with lerp 1
            // leaves the track finished, so nothing animates until Start rewinds it.
            m_ambients = new Vector3[3] { new Vector3(0), new Vector3(1), new Vector3(0) };
            m_ambientTime = 1.0f;
            m_ambientLerp = 1;
            m_ambientIndex = 2;

            // Movement speed holds at 1, then eases to 0.2; each segment lasts 0.5 / 3, about 0.17
            // seconds.
            m_speeds = new float[3] { 1, 1, 0.2f };
            m_speedTime = 0.5f;
            m_speedLerp = 1;
            m_speedIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_lensFlare"));
        }
        #endregion

        #region Methods
        public override void Draw()
        {
            DepthStencilState originalState = Global.Game.ScreenManager.GraphicsDevice.DepthStencilState;
            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            base.Draw();

            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = originalState;
        }
        #endregion
    }

    class LensFlareDotBlue : LensFlare
    {
        #region Constructor
        public LensFlareDotBlue()
            : base()
        {
            // Scale is (Next(75) + 75) / 100, so a draw of 25 gives 1.0. Both keyframes are equal,
            // so size stays fixed while the track still counts toward ModelFX's finish check.
            float scale = Global.Rand.Next(75) + 75;
            scale /= 100;

            m_scales = new float[2] { scale, scale };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1;
            m_scaleIndex = 1;

            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareDotBlue"));
        }
        #endregion
    }

    class HeavyFX : ModelFX
    { 
        #region Constructor
        public HeavyFX()
        {
            m_ambients = new Vector3[3] { new Vector3(0), new Vector3(1), new Vector3(0) };
            m_ambientTime = 0.5f;
            m_ambientLerp = 1;
            m_ambientIndex = 2;

            m_scales = new float[2] { 1.2f, 1.2f };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1;
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_Quick"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_particle"));
        }
        #endregion

        #region Methods
        public override void Draw()
        {
            DepthStencilState originalState = Global.Game.ScreenManager.GraphicsDevice.DepthStencilState;
            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            base.Draw();

            Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = originalState;
        }
        #endregion
    }
}
