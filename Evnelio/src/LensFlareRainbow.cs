/*
 * Sets up a lens flare variant with fixed scale settings and loads the rainbow flare texture when
 * it is constructed.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlareRainbow : LensFlare
    {
        public LensFlareRainbow()
        {
            // Set some variables
            m_scales = new float[] { 3f, 3f };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1f;
            m_scaleIndex = 1;

            // Global.ScreenManager must already be set before construction, since the texture is
            // loaded here.
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareRainbow"));
        }
    }
}
