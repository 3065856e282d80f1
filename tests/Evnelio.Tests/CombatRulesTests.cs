using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evnelio.Physics;
using Microsoft.Xna.Framework;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// The player's combat rules, called directly on a player that is not built (its models need
    /// a graphics device), in a gameplay screen that is never loaded.
    /// </summary>
    public class CombatRulesTests
    {
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        readonly List<Polygon> m_colliders = new List<Polygon>();

        public CombatRulesTests()
        {
            GameplayScreen screen = new GameplayScreen(GameplayScreen.GameLevel.NECRO);
            typeof(GameplayScreen).GetField("m_colliderList", Hidden).SetValue(screen, m_colliders);
        }

        #region Rules: blocking
        [Fact]
        public void AnAngleBlockableAttackIsBlockedOnlyWithinTheBlockAngleOfTheFacing()
        {
            // Facing right: a shallow attack from above is blocked, a steep one is not.
            Assert.True(Blocks(1, new Vector2(4, 1)));
            Assert.False(Blocks(1, new Vector2(1, 6)));
            // Facing left, the same from below.
            Assert.True(Blocks(-1, new Vector2(-4, -1)));
            Assert.False(Blocks(-1, new Vector2(-1, -6)));
        }

        /// <summary>
        /// Whether a player at the origin, guarding with the given facing (1 right, -1 left) in
        /// the reflect window, blocks an angle-blockable attack from the given point.
        /// </summary>
        static bool Blocks(int _facing, Vector2 _attacker)
        {
            Player player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
            ModelFX reflect = (ModelFX)RuntimeHelpers.GetUninitializedObject(typeof(BlockRFX));
            Set(player, "m_currentState", Enum.Parse(typeof(Player).GetNestedType("CharState", BindingFlags.NonPublic), "BLOCK"));
            Set(player, "m_movementFacing", Enum.ToObject(typeof(Character).GetNestedType("Facing", BindingFlags.NonPublic), _facing));
            Set(player, "m_blockValue", 2);
            Set(player, "m_blockAngle", 1.22f);
            Set(player, "m_blockRTime", 0.2f);
            Set(player, "m_blockRFX", reflect);
            // Invincible, so an attack that gets through does not go on to hurt the player.
            Set(player, "m_invincible", true);

            player.DamageBlock(5, _attacker, Vector3.Zero, true, true);
            return reflect.Visible;
        }
        #endregion

        #region Rules: the dash cast
        [Fact]
        public void ADashCastStopsAtTheLevelAndPassesThroughEnemies()
        {
            Vector2 from = new Vector2(0, 1), to = new Vector2(10, 1);
            m_colliders.Add(LevelTests.Box(0, 0, 1, 2, "Player"));
            m_colliders.Add(LevelTests.Box(2, 0, 1, 2, "Enemy"));
            m_colliders.Add(LevelTests.Box(6, 0, 1, 2, "Level"));

            Character.DashCastResult r = DashCast(from, to);
            Assert.True(r.intersect);
            Assert.Equal(new Vector2(6, 1), r.intersectionPoint);
            Assert.Equal(1, Assert.Single(r.intersectedEnemies).ID);

            // With the wall gone the dash reaches its end.
            m_colliders.RemoveAt(2);
            r = DashCast(from, to);
            Assert.False(r.intersect);
            Assert.Equal(to, r.intersectionPoint);
        }

        static Character.DashCastResult DashCast(Vector2 _from, Vector2 _to)
        {
            Player player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
            MethodInfo cast = typeof(Character).GetMethod("DashCast", Hidden);
            return (Character.DashCastResult)cast.Invoke(player, new object[] { _from, _to, false });
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Sets a protected or private field, also one declared by a base class; an enum field
        /// may take the name of its value.
        /// </summary>
        internal static void Set(object _target, string _field, object _value)
        {
            for (Type t = _target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(_field, Hidden | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(_target, field.FieldType.IsEnum && _value is string ? Enum.Parse(field.FieldType, (string)_value) : _value);
                    return;
                }
            }
            throw new MissingFieldException(_target.GetType().Name, _field);
        }
        #endregion
    }
}
