/*
 * A power that raises the player's damage and swaps the sword model to match its level.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class Strengthen : Power
    {
        /// <summary>
        /// Both tables are read with the level as index, so the level must be 0 to 5.
        /// </summary>
        protected float[] DAMAGE_MULTIPLIERS = new float[] {0, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f};
        protected string[] SWORD_PATHS = new string[] 
        { 
            "Models/Characters/Swords/obj_swords0", 
            "Models/Characters/Swords/obj_swords1", 
            "Models/Characters/Swords/obj_swords2", 
            "Models/Characters/Swords/obj_swords3", 
            "Models/Characters/Swords/obj_swords4", 
            "Models/Characters/Swords/obj_swords5"
        };

        public Strengthen(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
        }

        protected override void LateInit()
        {
            // The damage factor is 1 plus the level bonus times the refine value: level 3 with
            // refine 1.5 gives 1 + 0.3 × 1.5 = 1.45.
            Global.Game.Player.ApplyStrengthen(1f + DAMAGE_MULTIPLIERS[m_level]*m_refineMultiplier);
            Global.Game.Player.Sword.LoadModel(Global.ScreenManager.Game.Content.Load<Model>(SWORD_PATHS[m_level]));
        }
    }
}
