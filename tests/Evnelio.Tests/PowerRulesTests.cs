using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evnelio.Particles;
using Evnelio.Physics;
using Microsoft.Xna.Framework;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// The rules of the powers and their effects, called directly: the colours each particle
    /// system fills into its settings, and the time spell's passes at a given frame length.
    /// </summary>
    public class PowerRulesTests
    {
        #region Rules: particle colours
        [Fact]
        public void FireExplosionAndSyphonColourRangesReachFullWhite()
        {
            Assert.Equal(Color.White, new FireFX(null, null).Settings.MaxColor);
            Assert.Equal(Color.White, new FireTrailFX(null, null).Settings.MaxColor);
            Assert.Equal(Color.White, new ManticoreExplosionFX(null, null).Settings.MaxColor);
            Assert.Equal(Color.White, new ChewterFX(null, null).Settings.MaxColor);
            Assert.Equal(Color.White, new ChewterExplosionFX(null, null).Settings.MaxColor);
            Assert.Equal(Color.White, new SyphonFX(null, null).Settings.MinColor);
        }
        #endregion

        #region Rules: the time spell
        [Fact]
        public void EveryPassOfTheTimeSpellHitsAtTenFramesASecond()
        {
            GameplayScreen screen = new GameplayScreen(GameplayScreen.GameLevel.NECRO);
            CombatRulesTests.Set(screen, "m_player", Standing<Player>(0));
            Enemy enemy = Standing<Enemy>(4);
            CombatRulesTests.Set(enemy, "m_hurtFX", RuntimeHelpers.GetUninitializedObject(typeof(QuickFX)));
            CombatRulesTests.Set(enemy, "m_alive", true);
            CombatRulesTests.Set(enemy, "m_health", 100);
            ((List<Enemy>)typeof(GameplayScreen).GetField("m_enemyList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).Add(enemy);
            // Each frame alone carries a pass from its start past its midpoint to its end.
            CombatRulesTests.Set(screen, "deltaTime", 0.1f);

            // Built without its image's model, which needs a graphics device.
            TimeSpellImage image = (TimeSpellImage)RuntimeHelpers.GetUninitializedObject(typeof(TimeSpellImage));
            CombatRulesTests.Set(image, "m_timeImage", RuntimeHelpers.GetUninitializedObject(typeof(TimeImage)));
            image.MaxHits = 3;
            image.Damage = 5;
            image.Start(0);
            for (int i = 0; i < 10 && !image.IsDone(); i++)
                image.Update();

            Assert.True(image.IsDone());
            Assert.Equal(85, enemy.Health);
        }

        /// <summary>
        /// A character that is only a 1.5 by 3 box on the ground at the given X (its models need a
        /// graphics device).
        /// </summary>
        static T Standing<T>(float _x) where T : Character
        {
            T character = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            CombatRulesTests.Set(character, "m_polygon", LevelTests.Box(_x - 0.75f, 0, 1.5f, 3, ""));
            return character;
        }
        #endregion
    }
}
