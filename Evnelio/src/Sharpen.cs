/*
 * A Power whose level, 0 to 5, indexes tables of dash range, extra enemies per dash, dash cooldown
 * reduction and sword trail time, which LateInit applies to the player.
 */
using System;

namespace Evnelio
{
    class Sharpen : Power
    {
        protected int[] DASH_RANGE_ADD = { 0, 2, 4, 6, 8, 10 };
        protected int[] DASH_NUM_ENEMIES_ADD = { 0, 1, 2, 3, 4, 5 };
        protected float[] DASH_CD_MINUS = { 0, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f };
        protected float[] SWORD_TRAIL_TIME = { 0.1f, 0.3f, 0.5f, 0.7f, 0.9f, 1.1f };

        public Sharpen(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
        }

        protected override void LateInit()
        {
            // Range and enemy count are scaled by the refine multiplier and rounded, with halves
            // going to the even number, while cooldown and trail time are not scaled. At level 3
            // with refine 1.5, range is 9 and enemies 4.5 rounds to 4.
            Global.Game.Player.ApplySharpen((int)Math.Round(DASH_RANGE_ADD[m_level] * m_refineMultiplier), (int)Math.Round(DASH_NUM_ENEMIES_ADD[m_level] * m_refineMultiplier), DASH_CD_MINUS[m_level]);
            Global.Game.Player.Sword.SetLifeTimes(SWORD_TRAIL_TIME[m_level]);
        }
    }
}
