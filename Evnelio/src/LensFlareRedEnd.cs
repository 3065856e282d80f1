/*
 * Sets up a lens flare with both scale entries at 4 and loads the red end texture from the game's
 * content.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlareRedEnd : LensFlare
    {
        public LensFlareRedEnd()
        {
            m_scales = new float[] { 4, 4 };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1f;
            m_scaleIndex = 1;

            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareRedEnd"));
        }
    }
}
