/*
 * A lens flare whose only setup beyond the base constructor is loading a green dot texture.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class LensFlareDotGreen : LensFlare
    {
        public LensFlareDotGreen():
            base()
        {
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_lensFlareDotGreen"));
        }
    }
}
