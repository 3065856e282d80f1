using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    /// <summary>
    /// Works as a thin layer between the game and
    /// the effect itslef, same as in ReturnFX.cs.
    /// </summary>
    class LensFlareDotOrange : LensFlare
    {
        /// <summary>
        /// Only swaps in the orange dot texture. All behaviour comes from LensFlare, and
        /// Global.ScreenManager must already be set.
        /// </summary>
        public LensFlareDotOrange()
            : base()
        {
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Effects/tex_lensFlareDotOrange"));
        }
    }
}
