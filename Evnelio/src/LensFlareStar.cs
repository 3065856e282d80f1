/*
 * A lens flare using a star texture whose two scale values are both 8, so its size stays the same
 * between them.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlareStar : LensFlare
    {
        public LensFlareStar()
        {
            m_scales = new float[2] { 8f, 8f };
            m_scaleTime = 0.3f;
            m_scaleLerp = 1.0f;
            m_scaleIndex = 1;

            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareStar"));
        }
    }
}
