/*
 * A lens flare effect that loads the hexagonal flare texture when it is built.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlareHex : LensFlare
    {
        public LensFlareHex()
        {
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareHex"));
        }
    }
}
