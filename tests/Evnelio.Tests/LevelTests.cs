using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evnelio.Physics;
using Evnelio.Quests;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XMLGameLibrary;
using XNAnimation;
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
            // With the level still loaded, enemies that the game does not step are stepped here.
            EnemiesKeepTheirOwnTimesAndAim();
            QuestCopiesLookLikeTheirEntryAndAGhostHasNoQuestEffects();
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
            // A keyboard player who never had a game pad is not paused for the missing pad.
            Global.Game.HandleInput(new InputState());
            Assert.Null(d.Screen<PauseMenuScreen>());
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

        #region Rules on a loaded level: enemies
        static void EnemiesKeepTheirOwnTimesAndAim()
        {
            // An attack charged twice as long as its animation ends its charge at its own time.
            Dummy dummy = new Dummy();
            dummy.Attacks = new[] { new Attack { Animation = "Heavy", DefChargeTime = 0.7f, ChargeTime = 1.4f } };
            Assert.False(dummy.AttackAt(1f));
            Assert.True(dummy.AttackAt(1.4f));

            // A dash that reaches its target stays there through the cooldown, with no second
            // charge end.
            Vector2 start = new Vector2(500, 500), target = new Vector2(504, 500);
            dummy.DashFrom(start, target);
            for (int i = 0; i < 100 && dummy.DashLerp < 1f; i++)
                dummy.StepDash();
            dummy.StepDash();
            dummy.StepDash();
            Assert.Equal(target, dummy.Position);
            Assert.Equal(1f, dummy.DashLerp);
            Assert.Equal(0, dummy.Swooshes);

            // A single shot with no spread flies to the target and on past it.
            Shot shot = new Shot { Animation = "Throw", ProjectileHeight = 3, ProjectileStartOffset = new Vector2(0, 3) };
            Vector2[] path = dummy.Fire(shot, new Vector2(100, 0), new Vector2(110, 2));
            Assert.Equal(new Vector2(110, 2), path[2]);
            Assert.Equal(-6f, path[3].Y);

            // A fly lunging backward keeps facing forward, also far from the level's origin.
            Assert.True(new Fly().LungeFacesRight(new Vector2(100, 5), new Vector2(-2, -1.5f)));
        }

        static void QuestCopiesLookLikeTheirEntryAndAGhostHasNoQuestEffects()
        {
            // The level's quest list made to hold a copy of the tracked quest's mob, loaded into a
            // second screen with the level's content.
            GameplayScreen level = Global.Game;
            AIInfoQuest[] quests = level.content.Load<AIInfoQuest[]>(level.AIQuestXMLPaths[(int)level.gameLevel]);
            Assert.Equal(Global.QuestManager.TrackedQuestID, quests[0].QuestID);
            Vector2 questID = quests[1].QuestID;
            quests[1].QuestID = quests[0].QuestID;
            quests[1].CopyOf = 0;
            GameplayScreen copy = new GameplayScreen(level.gameLevel);
            Global.Game = level;
            copy.content = level.content;
            copy.LoadMobs();
            quests[1].QuestID = questID;
            quests[1].CopyOf = -1;

            List<Enemy> mobs = (List<Enemy>)typeof(GameplayScreen).GetField("m_enemyList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(copy);
            Enemy mob = mobs[mobs.Count - 2];
            Assert.True(mobs[mobs.Count - 1].IsQuestMob);
            Assert.Same(mob.Model, mobs[mobs.Count - 1].Model);
            Assert.Same(mob.Texture, mobs[mobs.Count - 1].Texture);

            // A quest mob in a ghost's texture gets no quest effects, and lives and dies without them.
            mob.Texture = new Texture2D(Global.ScreenManager.GraphicsDevice, 1, 1) { Name = "Textures/Characters/cha_TrogloGhost" };
            mob.MobID = 0;
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60f));
            mob.Update(time);
            mob.DrawAdditive(time);
            mob.Die();
            mob.Destroy();
        }

        /// <summary>An enemy of no kind on the manticore's model, stepped by the test.</summary>
        class Dummy : Enemy
        {
            public int Swooshes;

            public Dummy()
            {
                LoadModel(Global.Game.content.Load<SkinnedModel>("Models/Characters/Enemies/cha_Manticore_Model"));
                for (int i = 0; i < m_projectiles.Length; i++)
                    m_projectiles[i] = new Shell();
            }

            public float DashLerp { get { return m_dashLerpValue; } }

            /// <summary>Starts the first attack and steps it at the given time; true once charged.</summary>
            public bool AttackAt(float _time)
            {
                if (m_currentState != CharState.ATTACK)
                    ToAttack(0);
                m_attackTimer = _time;
                Attack();
                return m_attackCharged;
            }

            /// <summary>A dash whose charge has just ended, from the start to the target.</summary>
            public void DashFrom(Vector2 _start, Vector2 _target)
            {
                m_dashes = new[] { new Dash() };
                m_currentAttack = 0;
                m_position = m_dashStart = _start;
                m_dashTarget = _target;
                m_dashLength = Vector2.Distance(_start, _target);
                m_attackTimer = m_dashes[0].DefChargeTime;
                m_attackCharged = true;
                m_attackHit = false;
            }

            public void StepDash()
            {
                Dash();
            }

            protected override void DashSwoosh()
            {
                Swooshes++;
            }

            /// <summary>Fires the shot from the position at the target; the first projectile's path.</summary>
            public Vector2[] Fire(Shot _shot, Vector2 _position, Vector2 _target)
            {
                m_shots = new[] { _shot };
                m_currentAttack = 0;
                m_position = _position;
                m_shootTarget = _target;
                m_currentProjectile = 0;
                m_attackTimer = _shot.ChargeTime + _shot.HitTime;
                m_attackHit = false;
                Shoot();
                return ((Shell)m_projectiles[0]).Points;
            }
        }

        class Shell : Projectile
        {
            public Vector2[] Points { get { return m_points; } }
        }

        /// <summary>A fly that nothing blocks, stepped by the test.</summary>
        class Fly : FluffyFly
        {
            public Fly()
            {
                LoadModel(Global.Game.content.Load<SkinnedModel>("Models/Characters/Enemies/cha_Fly_Model"));
                m_movementBlockers = new string[0];
            }

            /// <summary>Faces right, then starts an attack with the given movement from the position.</summary>
            public bool LungeFacesRight(Vector2 _position, Vector2 _movement)
            {
                ChangeDirection(Facing.RIGHT);
                m_position = _position;
                m_attacks = new[] { new Attack { Animation = "Quick", Movement = _movement } };
                ToAttack(0);
                return m_movementFacing == Facing.RIGHT;
            }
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
        internal static Polygon Box(float x, float y, float w, float h, string tag)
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
        internal static IEnumerable ToNecropolis(GameDriver d)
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
