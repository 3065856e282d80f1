/*
 * Sets up a lens flare with both scale entries at 3 and loads the white halo texture from the
 * game's content.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlareHaloWhite : LensFlare
    {
        public LensFlareHaloWhite()
        {
            m_scales = new float[] { 3, 3 };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1f;
            m_scaleIndex = 1;

            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareHaloWhite"));
        }
    }
}
