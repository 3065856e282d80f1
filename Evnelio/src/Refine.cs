/*
 * A sword power whose level selects both a sword texture, applied to the player's sword in
 * LateInit, and a multiplier returned by GetMultiplier. Both tables are indexed by m_level, so the
 * valid levels are 0 to 5.
 */
#region Using Statements
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Evnelio
{
    class Refine : Power
    {
        #region Fields

        /// <summary>
        /// Levels 0 and 1 both give 1. From level 2 each level adds 0.15, reaching 1.6 at level 5.
        /// </summary>
        protected float[] POWER_MULTIPLIERS = { 1, 1, 1.15f, 1.30f, 1.45f, 1.60f };
        protected string[] TEX_PATHS = { "Textures/Characters/Swords/tex_sword0",
                                         "Textures/Characters/Swords/tex_sword1",
                                         "Textures/Characters/Swords/tex_sword2",
                                         "Textures/Characters/Swords/tex_sword3",
                                         "Textures/Characters/Swords/tex_sword4",
                                         "Textures/Characters/Swords/tex_sword5"};
        #endregion

        #region Methods

        public Refine(int _level)
        {
            m_level = _level;
        }

        protected override void LateInit()
        {
            // Global.Game.Player and its Sword must already exist when this runs. A level outside
            // 0 to 5 throws IndexOutOfRangeException here and in GetMultiplier.
            Global.Game.Player.Sword.LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>(TEX_PATHS[m_level]));
        }

        public float GetMultiplier()
        {
            return POWER_MULTIPLIERS[m_level];
        }

        #endregion
    }
}
