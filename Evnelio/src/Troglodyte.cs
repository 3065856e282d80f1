/*
 * Adds sound cues and its own chase rules to the Enemy base's state machine. LateInit splits
 * instances into two kinds. Ordinary ones close to within 5 units and attack. Pure ones, marked by
 * a texture name holding "Pure" or by one of three MobIDs, keep 10 units away: they back off from
 * a nearby player while the way is clear and taunt when cornered. Pursuing chooses between attack,
 * run, taunt and idle using ray casts against Global.Game.ColliderList, Waiting starts an attack
 * once the player is in range, and a grunt timer keeps grunts in pursuit from overlapping.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Evnelio.Physics;

namespace Evnelio
{
    class Troglodyte : Enemy
    {
        public Troglodyte()
        {
            // Field initializers run before this body, so health starts at 15.
            m_health = m_default_health;
        }
        protected override void LoadSounds()
        {
            m_sfxDeath = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_trog_death");
            m_sfxGrunt = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_trog_grunt");
            m_sfxTaunt = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_trog_taunt");
            m_sfxSlash = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_monster_slash");
            m_sfxStab = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_monster_stab");
            // The grunt cooldown equals the clip length, so in pursuit a new grunt waits until the
            // last one has finished.
            m_gruntTime = (float)m_sfxGrunt.Duration.TotalSeconds;
        }
        public override void Destroy()
        {
            base.Destroy();
        }
        protected override void LateInit()
        {
            base.LateInit();
            // The base runs first. Ordinary enemies attack from 5 units; pure ones use 10 as the
            // range inside which they retreat.
            if (!m_texture.Name.Contains("Pure") && MobID != 300012 && MobID != 310012 && MobID != 320012)
                m_shortDistance = 5;
            else
            {
                m_pure = true;
                m_shortDistance = 10;
            }
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The timer stops rising once it reaches the clip length; Pursuing resets it to zero
            // after each grunt.
            if (m_gruntTimer < m_gruntTime)
                m_gruntTimer += Global.Game.DeltaTime;
        }
        protected override void Run()
        {
            base.Run();
        }
        protected override void ToDead()
        {
            base.ToDead();
            Global.Game.Play2DSound(m_sfxDeath, Global.Game.RandomFloat(-.2f, .2f), m_position);
        }
        protected override void ToTaunt()
        {
            base.ToTaunt();
            // Clearing the flag lets every new taunt play its sound.
            m_tauntSoundPlayed = false;
        }
        protected override void Taunt()
        {
            base.Taunt();
            if (!m_tauntSoundPlayed)
            {
                // The sound can only start while the clip is between 200 and 400 ms; a frame that
                // jumps past that window plays no sound for that loop.
                if (m_animationController.Time.TotalMilliseconds >= 200 &&
                    m_animationController.Time.TotalMilliseconds <= 400)
                {
                    Global.Game.Play2DSound(m_sfxTaunt, Global.Game.RandomFloat(-.3f, .3f), m_position);
                    m_tauntSoundPlayed = true;
                }
            }
            else
            {
                // In the last 50 ms of the clip the flag is cleared, so a looping taunt plays its
                // sound again on the next cycle.
                if (m_animationController.Time.TotalMilliseconds >=
                    m_animationController.AnimationClip.Duration.TotalMilliseconds - 50)
                    m_tauntSoundPlayed = false;
            }
        }
        protected override void ToPursuing()
        {
            base.ToPursuing();
            // Pursuit starts from the idle state; the branches in Pursuing switch to run or taunt
            // from there.
            ToIdle();
        }
        protected override void Pursuing()
        {
            base.Pursuing();
            // The ray runs from this enemy's centre to the player's and is blocked by "Level" and
            // "Enemy" colliders; only the ordinary branch uses it, to require a clear line before
            // attacking.
            RayCastResult rc = CollisionDetection.RayCast(m_polygon.Center, Global.Game.Player.Polygon.Center,
                    Global.Game.ColliderList, m_attackCheckBlockers, (int)ID);
            if (!m_pure)
            {
                if (m_distToPlayerX < m_shortDistance && (!rc.Intersect))
                {
                    if (m_aiState != AIState.ACTION)
                    {
                        // Grunts need the sight check and an expired cooldown; the attack below
                        // starts either way.
                        if (m_sightChecked && m_gruntTimer >= m_gruntTime)
                        {
                            Global.Game.Play2DSound(m_sfxGrunt, Global.Game.RandomFloat(-.2f, .2f), m_position);
                            m_gruntTimer = 0;
                        }
                        // Action 2 is chosen when m_vecToPlayer.Y is above 2, otherwise action 0.
                        if (m_vecToPlayer.Y > 2)
                            ToAction(2);
                        else
                            ToAction(0);
                    }
                }
                else
                {
                    if (m_aiState != AIState.ACTION)
                    {
                        float dist = CheckGroundIrregularity();
                        // The probe starts 1.5 ahead of the centre and drops 2, so flat ground
                        // about 1.5 below the centre passes; a step or a drop ahead gives a
                        // distance outside 1.4–1.6, and the enemy taunts instead of running.
                        if (dist > 1.6f || dist < 1.4f)
                        {
                            if (m_currentState != CharState.TAUNT)
                            {
                                UpdateFacing(Global.Game.Player.Position);
                                ToTaunt();
                            }
                        }
                        else
                        {
                            if (!m_pure)
                            {
                                UpdateFacing(Global.Game.Player.Position);
                                // Here the full distance is tested rather than only its X part, so
                                // the enemy keeps running while the player is farther than 5
                                // units, even when it is above or below.
                                if (m_currentState != CharState.RUN && m_vecToPlayer.Length() > m_shortDistance)
                                {
                                    ToRun();
                                }
                            }
                            else
                            {
                                if (m_currentState != CharState.IDLE)
                                    ToIdle();
                            }
                        }
                    }
                }
            }
            else
            {
                bool noNotch = false, noNotchBack = false;

                // Standing at edge of platform
                float d = CheckObstacles(m_endCheckVec);
                // The distance is squared, so it is compared with 1.5² = 2.25: a wall or another
                // enemy 1 unit ahead gives 1, below 2.25, and counts as blocked.
                noNotch = d < m_endCheckVec.X * m_endCheckVec.X;

                // Standing at edge of platform
                d = CheckObstacles(-m_endCheckVec);
                // The negated vector probes the side behind the current facing.
                noNotchBack = d < m_endCheckVec.X * m_endCheckVec.X;

                if (m_distToPlayerX < m_shortDistance)
                {
                    
                    bool hostileDir = false;
                    // The direction is hostile when the enemy faces the side where the player is.
                    if (m_movementFacing == Facing.RIGHT && m_vecToPlayer.X > 0)
                    {
                        hostileDir = true;
                    }
                    else if (m_movementFacing == Facing.LEFT && m_vecToPlayer.X < 0)
                    {
                        hostileDir = true;
                    }
                    if (hostileDir && !noNotchBack)
                    {
                        // The target is on the far side from m_vecToPlayer, so the enemy turns
                        // away and runs; this branch needs the ground behind to be clear.
                        UpdateFacing(m_position - m_vecToPlayer);
                        if (m_currentState != CharState.RUN)
                        {
                            ToRun();
                        }
                    }
                    else if (!hostileDir && !noNotch)
                    {
                        if (m_currentState != CharState.RUN)
                        {
                            ToRun();
                        }
                    }
                    else
                    {
                        // Blocked on the side it would flee to, so it faces the player and taunts.
                        UpdateFacing(Global.Game.Player.Position);
                        if (m_currentState != CharState.TAUNT)
                        {
                            ToTaunt();
                        }
                    }
                }
                else
                {
                    // Outside the 10-unit range a pure enemy holds its ground and taunts.
                    UpdateFacing(Global.Game.Player.Position);
                    if (m_currentState != CharState.TAUNT)
                    {
                        ToTaunt();
                    }
                }
            }
        }
        protected override void Waiting()
        {
            base.Waiting();
            // Unlike Pursuing, this needs no clear line of sight, the grunt skips the cooldown,
            // and action 1 replaces action 0.
            if (m_distToPlayerX < m_shortDistance && m_aiState != AIState.ACTION)
            {
                if (m_sightChecked)
                {
                    Global.Game.Play2DSound(m_sfxGrunt, Global.Game.RandomFloat(-.2f, .2f), m_position);
                }
                if (m_vecToPlayer.Y > 2)
                    ToAction(2);
                else
                    ToAction(1);
            }
        }
        public override void PlayerInSight()
        {
            base.PlayerInSight();
            // Pursuit starts on sight unless the enemy is dead, waiting, stunned or already in an
            // action.
            if (m_currentState != CharState.DEAD && (
                m_aiState != AIState.WAITING &&
                m_aiState != AIState.AISTUNNED &&
                m_aiState != AIState.ACTION))
            {
                ToPursuing();
            }
        }
        public override void PlayerOutOfSight()
        {
            base.PlayerOutOfSight();
            // Waiting is not excluded here, so losing sight of the player moves a waiting enemy to
            // idling.
            if (m_currentState != CharState.DEAD &&
                m_aiState != AIState.AISTUNNED && m_aiState != AIState.ACTION)
            {
                ToIdling();
            }
        }

        protected virtual float CheckGroundIrregularity()
        {
            // The offset is scaled by the integer value of m_movementFacing, so the probe point
            // moves to the side the enemy faces.
            Vector2 curHitPoint = m_polygon.Center + m_endCheckVec * (int)m_movementFacing;
            Vector2 endPoint = curHitPoint + m_endCheckDownVec;
            RayCastResult rc = CollisionDetection.RayCast(curHitPoint, endPoint, Global.Game.ColliderList, m_endCheckBlockers);
            // Returns the plain distance, unlike the two methods below, which return squared
            // distances.
            return Vector2.Distance(curHitPoint, rc.IntersectPoint);
        }
        protected virtual float CheckGroundIrregularity(Vector2 _checkVec)
        {
            Vector2 curHitPoint = m_polygon.Center + _checkVec * (int)m_movementFacing;
            Vector2 endPoint = curHitPoint + m_endCheckDownVec;
            RayCastResult rc = CollisionDetection.RayCast(curHitPoint, endPoint, Global.Game.ColliderList, m_endCheckBlockers);
            // Squared distance, so callers must compare it with squared limits.
            return Vector2.DistanceSquared(curHitPoint, rc.IntersectPoint);
        }
        protected virtual float CheckObstacles(Vector2 _checkVec)
        {
            Vector2 curHitPoint = m_polygon.Center + _checkVec * (int)m_movementFacing;
            // The ray runs horizontally from the centre to the probe point, and both level
            // geometry and enemies stop it.
            RayCastResult rc = CollisionDetection.RayCast(m_polygon.Center, curHitPoint, Global.Game.ColliderList, m_obstacles,
                                                          (int)ID);
            return Vector2.DistanceSquared(m_polygon.Center, rc.IntersectPoint);
        }

        protected override void AttackSwoosh()
        {
            base.AttackSwoosh();
            string clipName = m_animationController.AnimationClip.Name;
            // Quick, Heavy and Dash play the stab sound, Quick2 plays the slash, and any other
            // clip plays nothing.
            if (clipName == "Quick" || clipName == "Heavy" || clipName == "Dash")
            {
                Global.Game.Play2DSound(m_sfxStab, Global.Game.RandomFloat(-.2f, .2f), m_position);
            }
            else if (clipName == "Quick2")
            {
                Global.Game.Play2DSound(m_sfxSlash, Global.Game.RandomFloat(-.2f, .2f), m_position);
            }
        }

        protected string[] m_endCheckBlockers = new string[]{ "Level" };
        /// <summary>
        /// Including "Enemy" here means other enemies block the pure kind's retreat probes and the
        /// line-of-sight check.
        /// </summary>
        protected string[] m_obstacles = new string[] { "Level", "Enemy" };
        protected string[] m_attackCheckBlockers = new string[] { "Level", "Enemy" };

        /// <summary>
        /// Horizontal reach of the probes: 1.5 units in the facing direction.
        /// </summary>
        protected Vector2 m_endCheckVec = new Vector2(1.5f, 0);
        /// <summary>
        /// Downward reach of the ground probe: 2 units below the forward probe point.
        /// </summary>
        protected Vector2 m_endCheckDownVec = new Vector2(0, -2);
        protected bool m_pure;
        protected SoundEffect m_sfxDeath;
        protected SoundEffect m_sfxGrunt;
        protected SoundEffect m_sfxTaunt;
        protected SoundEffect m_sfxSlash;
        protected SoundEffect m_sfxStab;
        protected float m_gruntTimer;
        protected float m_gruntTime;

        #region CONSTS
        
        protected int m_default_health = 15;

        #endregion
    }
}
