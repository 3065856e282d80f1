using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evnelio.Physics;
using Evnelio.Quests;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Evnelio.Tests
{
    /// <summary>
    /// Playing a level and leaving it, on the real game: a new game's first quest is the
    /// troglodyte champion in the Necropolis, the village's first level entry.
    /// </summary>
    public class LevelTests
    {
        #region Job 8: play a level
        [Fact]
        public void AttacksKillTheTroglodytesAndTheChampionsObjectiveCompletes()
        {
            GameDriver.Play(typeof(LevelTests), nameof(ChampionScript));
        }

        static IEnumerable ChampionScript(GameDriver d)
        {
            yield return ToNecropolis(d);
            Objective champion = Global.QuestManager.TrackedQuest.Objectives[0];
            Assert.False(champion.Completed);
            // A troglodyte stands before the champion: walk right and strike whatever is in reach.
            for (int i = 0; i < 400 && !champion.Completed; i++)
            {
                if (Global.Game.GetEnemyIDsInRange(Global.Game.Player.Position, 3.5f, false).Length > 0)
                {
                    yield return d.Press(Keys.A);
                }
                else
                {
                    d.Hold(Keys.Right);
                    yield return d.Frames(10);
                    d.Release(Keys.Right);
                }
            }
            Assert.True(champion.Completed);
            Assert.False(Global.Game.GetEnemy(0).Alive);
            Assert.Equal(QuestManager.GameProgress.AFTER_KILLS, Global.QuestManager.GameProg);
            yield return d.UntilScreen<MessageBoxScreen>();
        }
        #endregion

        #region Job 9: leave a level
        [Fact]
        public void ReturnToVillageFromThePauseMenuCountsDownThenLoadsTheVillage()
        {
            GameDriver.Play(typeof(LevelTests), nameof(ReturnScript));
        }

        static IEnumerable ReturnScript(GameDriver d)
        {
            yield return ToNecropolis(d);
            yield return d.Press(Keys.Escape);
            yield return d.UntilScreen<PauseMenuScreen>();
            // Power log, map, options, help, then "Return to village".
            for (int i = 0; i < 4; i++)
                yield return d.Press(Keys.Down);
            yield return d.Press(Keys.Enter);
            yield return d.UntilScreen<MessageBoxScreen>();
            yield return PressUntil(d, Keys.Enter, () => d.Top() is GameplayScreen);
            Assert.True(Global.Game.Returning);
            yield return d.Until(() => d.Screen<VillageScreen>() != null, "the village", 15);
            Assert.Null(Global.Game);
        }

        [Fact]
        public void DeathShowsTheDeathScreenThenTheVillage()
        {
            GameDriver.Play(typeof(LevelTests), nameof(DeathScript));
        }

        static IEnumerable DeathScript(GameDriver d)
        {
            yield return ToNecropolis(d);
            // Stand by the first troglodyte and let it strike.
            d.Hold(Keys.Right);
            yield return d.Until(() => Global.Game.GetEnemyIDsInRange(Global.Game.Player.Position, 3.5f, false).Length > 0, "the troglodyte");
            d.Release(Keys.Right);
            yield return d.Until(() => d.Screen<DeathScreen>() != null, "the death screen", 240);
            Assert.Null(Global.Game);
            yield return d.Until(() => d.Screen<VillageScreen>() != null, "the village", 15);
        }
        #endregion

        #region Rules: polygon collision and ray casts
        [Fact]
        public void PolygonCollisionFindsOverlapComingContactAndThePushOut()
        {
            Polygon a = Box(0, 0, 2, 2, "Player");
            Polygon b = Box(1.5f, 0.5f, 2, 2, "Level");
            Vector2 still = Vector2.Zero;
            PolygonCollisionResult r = CollisionDetection.PolygonCollision(ref a, ref b, ref still);
            Assert.True(r.Intersect);
            Assert.True(r.WillIntersect);
            // The shortest way out is the 0.5 overlap along X, pushing A away from B.
            Assert.Equal(-0.5f, r.MinimumTranslationVector.X, 4);
            Assert.Equal(0f, r.MinimumTranslationVector.Y, 4);

            Polygon c = Box(3, 0, 2, 2, "Level");
            r = CollisionDetection.PolygonCollision(ref a, ref c, ref still);
            Assert.False(r.Intersect || r.WillIntersect);
            Vector2 step = new Vector2(1.5f, 0);
            r = CollisionDetection.PolygonCollision(ref a, ref c, ref step);
            Assert.False(r.Intersect);
            Assert.True(r.WillIntersect);

            // An open door's disabled polygon lets everything through.
            b.Enabled = false;
            r = CollisionDetection.PolygonCollision(ref a, ref b, ref still);
            Assert.False(r.Intersect || r.WillIntersect);
        }

        [Fact]
        public void RayCastStopsAtTheNearestPolygonOfTheGivenTags()
        {
            List<Polygon> polygons = new List<Polygon> { Box(4, 0, 2, 2, "Level"), Box(2, 0, 1, 2, "Enemy"), Box(8, 0, 2, 2, "Player") };
            string[] blockers = { "Player", "Level" };
            Vector2 from = new Vector2(0, 1), to = new Vector2(12, 1);

            // The enemy nearer on the way is not a blocker: the wall at X 4 stops the ray.
            RayCastResult r = CollisionDetection.RayCast(from, to, polygons, blockers);
            Assert.True(r.Intersect);
            Assert.Equal(0, r.PolygonID);
            Assert.Equal(new Vector2(4, 1), r.IntersectPoint);

            // With the wall left out the player behind it is seen.
            r = CollisionDetection.RayCast(from, to, polygons, blockers, 0);
            Assert.Equal(2, r.PolygonID);
            Assert.Equal(new Vector2(8, 1), r.IntersectPoint);

            r = CollisionDetection.RayCast(from, to, polygons, new[] { "Lever" });
            Assert.False(r.Intersect);
            Assert.Equal(to, r.IntersectPoint);
        }

        /// <summary>A box from (x, y) of the given size, its points in order.</summary>
        static Polygon Box(float x, float y, float w, float h, string tag)
        {
            Polygon p = new Polygon();
            p.Points.Add(new Vector2(x, y));
            p.Points.Add(new Vector2(x, y + h));
            p.Points.Add(new Vector2(x + w, y + h));
            p.Points.Add(new Vector2(x + w, y));
            p.BuildEdgesOrdered();
            p.Tag = tag;
            return p;
        }
        #endregion

        #region Rules: the level's chunk window
        [Fact]
        public void ChunkWindowIsTheWholeGridOnTheFirstFrameThenFollowsThePlayer()
        {
            ChunkLevel level = ChunkLevel.At(18, 12);
            GameTime time = new GameTime();
            level.Update(time);
            Assert.Equal(new Rectangle(0, 0, 226, 226), level.Window);

            level.DrawAdditive();
            for (int i = 0; i < 6; i++)
                level.Update(time);
            // Four chunks left to four right of the player's, three rows up to two down.
            Assert.Equal(18, level.PlayerChunk[0]);
            Assert.Equal(new Rectangle(14, 9, 9, 6), level.Window);

            // Chunks are 16 units, X rounded half away from zero: 40 is chunk 3 past the base, -24
            // is chunk -2. The window moves on the sixth frame only.
            level.Stand(40, 0);
            for (int i = 0; i < 5; i++)
                level.Update(time);
            Assert.Equal(14, level.Window.X);
            level.Update(time);
            Assert.Equal(21, level.PlayerChunk[0]);
            Assert.Equal(17, level.Window.X);
            level.Stand(-24, 0);
            for (int i = 0; i < 6; i++)
                level.Update(time);
            Assert.Equal(16, level.PlayerChunk[0]);

            // Rows grow downward: 20 units below the base is row 2 past it.
            level.Stand(0, -20);
            for (int i = 0; i < 6; i++)
                level.Update(time);
            Assert.Equal(14, level.PlayerChunk[1]);
        }

        [Fact]
        public void ChunkWindowStaysInsideTheGridAtItsEdges()
        {
            ChunkLevel level = ChunkLevel.At(2, 0);
            GameTime time = new GameTime();
            level.DrawAdditive();
            level.Stand(-200, 100);
            for (int i = 0; i < 6; i++)
                level.Update(time);
            Assert.Equal(new Rectangle(0, 0, 0, 0), level.Window);

            level.Stand(16 * 230, -16 * 230);
            for (int i = 0; i < 6; i++)
                level.Update(time);
            Assert.Equal(new Rectangle(226, 226, 0, 0), level.Window);
        }

        /// <summary>
        /// A level of empty chunks with the given base chunk, in a gameplay screen whose player
        /// stands where the test puts it (the player is not built: its models need a graphics device).
        /// </summary>
        class ChunkLevel : Level
        {
            static readonly FieldInfo s_player = typeof(GameplayScreen).GetField("m_player", BindingFlags.Instance | BindingFlags.NonPublic);
            static readonly FieldInfo s_position = typeof(Character).GetField("m_position3d", BindingFlags.Instance | BindingFlags.NonPublic);

            ChunkLevel(int _baseX, int _baseY)
            {
                for (int i = 0; i < m_chunks.GetLength(0); i++)
                    for (int j = 0; j < m_chunks.GetLength(1); j++)
                        m_chunks[i, j] = new Chunk();
                m_baseChunk[0] = _baseX;
                m_baseChunk[1] = _baseY;
            }

            public static ChunkLevel At(int _baseX, int _baseY)
            {
                GameplayScreen screen = new GameplayScreen(GameplayScreen.GameLevel.NECRO);
                screen.ScreenManager = new ScreenManager(null);
                // Never loaded, so nothing to unload: its finalizer would unload a null player.
                GC.SuppressFinalize(screen.ScreenManager);
                s_player.SetValue(screen, RuntimeHelpers.GetUninitializedObject(typeof(Player)));
                return new ChunkLevel(_baseX, _baseY);
            }

            public void Stand(float _x, float _y)
            {
                s_position.SetValue(Global.Game.Player, new Vector3(_x, _y, 0));
            }

            public Rectangle Window
            {
                get { return new Rectangle(m_iX, m_iY, m_limitX - m_iX, m_limitY - m_iY); }
            }
        }
        #endregion

        #region Helpers
        /// <summary>New game in the first slot, then the village's first entry, the Necropolis.</summary>
        static IEnumerable ToNecropolis(GameDriver d)
        {
            yield return d.ToVillage();
            yield return d.Press(Keys.Enter);
            // The level opens with the tutorial's message.
            yield return d.UntilScreen<MessageBoxScreen>(120);
            Assert.Equal(GameplayScreen.GameLevel.NECRO, Global.Game.gameLevel);
            yield return PressUntil(d, Keys.Enter, () => d.Top() is GameplayScreen);
        }

        /// <summary>Presses the key again and again until the condition holds.</summary>
        static IEnumerable PressUntil(GameDriver d, Keys key, Func<bool> done)
        {
            for (int i = 0; i < 20 && !done(); i++)
            {
                yield return d.Press(key);
                yield return d.Frames(30);
            }
            Assert.True(done(), "no effect of " + key + "; screens: " + d.ScreenNames());
        }
        #endregion
    }
}
