/*
 * Runs one enemy each frame. It measures the distance to the player, then decides whether to
 * simulate and draw the enemy, using distance limits and the camera frustum. When it does
 * simulate, it steps the animation in fixed increments and runs collision and gravity. It then
 * drives two state machines: CharState handles the body and its animations, and AIState handles
 * decisions. Combat moves come from data arrays; an Action's Attacks list is walked step by step
 * by NextAction. Projectiles sit in a reused ring of ten slots. Update must come before Draw in
 * each frame, because Draw clears the per-frame flags that Update sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using Evnelio.Physics;
using Evnelio.Particles;
using Evnelio.Quests;
using XMLGameLibrary;

namespace Evnelio
{
    /// <summary>
    /// Enemy built on Character. The arrays of attacks, dashes, shots, move-bys and actions are
    /// filled through the properties near the end, and combat steps index into them.
    /// </summary>
    internal class Enemy : Character
    {
        #region Attributes

        #region Declarations
        /// <summary>
        /// Compared against a squared distance in Patrolling, so a waypoint counts as reached
        /// within 1 unit.
        /// </summary>
        protected const float WAYSWITCH_DISTANCE = 1f;

        /// <summary>
        /// Compared against the squared distance to the player, so 625 means a radius of 25 units.
        /// DrawAdditive compares it against the plain length of the vector to the player instead.
        /// </summary>
        protected const float DRAW_DISTANCE = 625f;
        /// <summary>
        /// Vertical draw limit used only when the enemy's Y is greater than the player's; on the
        /// other side UPDATE_Y_DISTANCE is used instead.
        /// </summary>
        protected const float DRAW_Y_DISTANCE = 16f;
        /// <summary>
        /// Also compared against a squared distance: 625 - 96 = 529 gives a radius of 23 units.
        /// Dead or stunned enemies scale it by 1.5 to 793.5, a radius of about 28.2 units.
        /// </summary>
        protected const float UPDATE_DISTANCE = 625f - 96f; // should be smaller then draw distance
        protected const float UPDATE_Y_DISTANCE = 14f; // should be smaller then draw distance

        /// <summary>
        /// Passed to ModDied and quest kill tracking in ToDead, and checked in LaunchHurtFX.
        /// </summary>
        public int MobID;
        /// <summary>
        /// Passed to the player's health-pickup check and to the quest bounty in ToDead.
        /// </summary>
        public int Bounty;
        /// <summary>
        /// When set, LateInit creates a quest particle effect, unless the texture name contains
        /// "Ghost".
        /// </summary>
        public bool IsQuestMob;
        public bool IsHeavy;
        /// <summary>
        /// Recomputed at the end of every Update: true when at least one projectile slot was
        /// updated that frame.
        /// </summary>
        public bool HasActiveProjectiles;

        // Common
        protected float m_speed = 1.5f;

        /// <summary>
        /// Limit on horizontal speed per second. Update turns it into a per-frame clamp on
        /// m_velocity.X, and the MoveSpeed property exposes it.
        /// </summary>
        protected float m_maxVelocity = 8f;

        /// <summary>
        /// World-space copy of m_baseBoundingBox, moved to m_position3d each frame for the frustum
        /// test.
        /// </summary>
        protected BoundingBox m_boundingBox;
        /// <summary>
        /// Box around the local collision points, built once in BuildCollision.
        /// </summary>
        protected BoundingBox m_baseBoundingBox;

        /// <summary>
        /// Added to the collision polygon in ToDead, which shifts the dead enemy's collider 10000
        /// units along Y.
        /// </summary>
        protected Vector2 m_polygonDeadOffset = new Vector2(0f, 10000f);

        protected float m_sightTimer;
        protected float m_idleTimer;
        protected float m_waitTimer;

        /// <summary>
        /// The distance fields are refreshed at the start of Update. The X and Y fields hold
        /// absolute differences.
        /// </summary>
        protected float m_distToPlayerSqr;
        protected float m_distToPlayerX, m_distToPlayerY;

        /// <summary>
        /// Set by the distance and frustum tests in Update. Forced true while not stunned, and
        /// cleared again at the end of Draw.
        /// </summary>
        protected bool m_updatable;
        protected bool m_drawable;
        /// <summary>
        /// Stays true until the first Draw after an update. On that frame the enemy and all its
        /// projectiles update regardless of distance, but animation, physics and AI are skipped.
        /// </summary>
        protected bool m_firstFrame = true;

        /// <summary>
        /// Indexed by the Y value of an attack step (kind 1) in an action.
        /// </summary>
        protected Attack[] m_attacks;

        protected float m_attackTimer;
        protected int m_currentAttack;
        protected bool m_attackCharged;
        protected bool m_attackHit;

        /// <summary>
        /// Indexed by the Y value of a dash step (kind 3); m_currentAttack holds the active index
        /// while dashing.
        /// </summary>
        protected Dash[] m_dashes;

        protected Vector2 m_dashTarget;
        /// <summary>
        /// A Y of zero makes DashChargeEnd keep the dash target at the enemy's current height, so
        /// the dash stays horizontal.
        /// </summary>
        protected Vector2 m_dashTargetEnabledAxes = new Vector2(1f, 0f);
        protected Vector2 m_dashStart;
        /// <summary>
        /// Runs from 0 to 1 along the segment from m_dashStart to m_dashTarget during the hit phase
        /// of a dash.
        /// </summary>
        protected float m_dashLerpValue;
        /// <summary>
        /// Length of that segment after it is shortened; DashHit divides by it to set the lerp
        /// rate.
        /// </summary>
        protected float m_dashLength;

        /// <summary>
        /// Indexed by the Y value of a shoot step (kind 2).
        /// </summary>
        protected Shot[] m_shots;
        /// <summary>
        /// Fixed pool of ten projectiles. Every loop over it first checks slot 0 and then touches
        /// all ten slots, so the pool is expected to be either wholly filled or wholly empty.
        /// </summary>
        protected Projectile[] m_projectiles = new Projectile[10];
        /// <summary>
        /// Next pool slot to fire. It wraps to 0 after the last slot, so new shots reuse the oldest
        /// slots.
        /// </summary>
        protected int m_currentProjectile;
        /// <summary>
        /// Aim point picked in ToShoot and used when the shot is released in Shoot.
        /// </summary>
        protected Vector2 m_shootTarget;

        /// <summary>
        /// Indexed by the Y value of a move-by step (kind 4).
        /// </summary>
        protected MoveBy[] m_moveBy;
        /// <summary>
        /// Destination of the current move-by, already cut short by any blocker hit by the raycast
        /// in ToMoveBy.
        /// </summary>
        protected Vector2 m_movePosition;
        /// <summary>
        /// While set, Run stops the enemy once it reaches or passes m_movePosition along X, then
        /// moves on to the next action step.
        /// </summary>
        protected bool m_isMovingBy;

        /// <summary>
        /// Scripted sequences. Each entry's Attacks holds Vector2 steps: X picks the kind and Y
        /// holds an index or a wait time (see NextAction).
        /// </summary>
        protected XMLGameLibrary.Action[] m_actions;
        /// <summary>
        /// Index of the running entry in m_actions.
        /// </summary>
        protected int m_currentActionID;
        /// <summary>
        /// Step index inside the running action. ToAction sets it to -1 so that the first
        /// NextAction call lands on step 0.
        /// </summary>
        protected int m_currentAttackID;
        protected float m_waitActionTimer;
        /// <summary>
        /// Length of the current wait step in seconds, taken from the step's Y value.
        /// </summary>
        protected float m_waitActionTime;

        /// <summary>
        /// Set after each sight raycast, which Update runs at most every m_sightTime. ToAction
        /// consumes it, so a new action can start only after a sight check since the last one.
        /// </summary>
        protected bool m_sightChecked;

        #region AI
        protected AIState m_aiState;

        /// <summary>
        /// Stored by LoadPath. Idling and Patrolling index into it, so it must hold at least one
        /// point.
        /// </summary>
        protected Vector2[] m_waypoints;
        protected int m_currentWaypoint;

        /// <summary>
        /// Length of the sight ray in every AI state except PURSUING.
        /// </summary>
        protected float m_sightRange = 14f;
        /// <summary>
        /// Longer sight ray used while PURSUING.
        /// </summary>
        protected float m_pursueRange = 20f;
        /// <summary>
        /// Minimum gap in seconds between sight raycasts.
        /// </summary>
        protected float m_sightTime = 0.05f;
        /// <summary>
        /// Seconds spent idling before moving to the next waypoint.
        /// </summary>
        protected float m_idleTime = 2f;
        /// <summary>
        /// Overwritten by every ToWaiting call with the time passed in.
        /// </summary>
        protected float m_waitTime = 2f;

        /// <summary>
        /// Vector from the enemy to the player, refreshed in Update only while not stunned.
        /// </summary>
        protected Vector2 m_vecToPlayer = Vector2.Zero;
        /// <summary>
        /// Normalized form of m_vecToPlayer, used to aim the sight ray and to pick shoot targets.
        /// </summary>
        protected Vector2 m_dirToPlayer = Vector2.Zero;

        protected float m_veryShortDistance = 3f;
        protected float m_shortDistance = 5f;
        protected float m_mediumDistance = 7f;
        protected float m_longDistance = 10f;

        /// <summary>
        /// Collider tags that stop the sight ray, so level geometry can hide the player.
        /// </summary>
        protected string[] m_visionBlockers = { "Player", "Level" };
        /// <summary>
        /// Collider tags that cut a move-by short. The enemy's own collider is passed as the one to
        /// skip.
        /// </summary>
        protected string[] m_movementBlockers = { "Player", "Level", "Enemy" };

        protected bool m_playerInSight;
        #endregion

        #region FX
        /// <summary>
        /// Impact effect placed by LaunchQuickFX when a melee attack lands.
        /// </summary>
        protected QuickFX m_quickFX;
        /// <summary>
        /// Hurt effect started by LaunchHurtFX.
        /// </summary>
        protected QuickFX m_hurtFX;
        #endregion

        protected bool m_tauntSoundPlayed;
        /// <summary>
        /// The near-enemy flags are cleared at the start of each Update and set again by NearEnemy.
        /// </summary>
        protected bool m_nearEnemy = false;
        protected bool m_nearEnemyInfront = false;
        protected bool m_nearEnemyInback = false;

        /// <summary>
        /// Holds leftover time between fixed animation steps.
        /// </summary>
        protected float m_animationTimer = 0f;
        /// <summary>
        /// Length of one fixed animation step in seconds.
        /// </summary>
        protected float m_animationTime = 0.025f;

        protected bool m_checkCollisionsNextFrame;
        /// <summary>
        /// Scales world speed into run animation speed in Update.
        /// </summary>
        protected float m_runAnimSpeedMultiplier = 0.125f;

        /// <summary>
        /// Set only through Stun(bool). While set, animation, AI and base updates stop, though
        /// effects and projectiles keep running.
        /// </summary>
        protected bool m_stunned;
        /// <summary>
        /// True when Update ran the enemy this frame. Draw only draws, and only resets the frame
        /// flags, when it is set.
        /// </summary>
        protected bool m_hasUpdated;

        protected ParticleEmitter m_questEmitter;
        protected QuestMobFX m_questFX;

        /// <summary>
        /// Ambient colour passed to Flash when an attack or shot deals more than 2 damage.
        /// </summary>
        protected Vector3 m_unblockableAmbient = new Vector3(5f, 5f, 5f);

        /// <summary>
        /// Body state. UpdateStates dispatches IDLE through TAUNT except JUMP; JUMP and NONE have
        /// no handler.
        /// </summary>
        protected enum CharState
        {
            IDLE, RUN, JUMP, DASH, SHOOT, ATTACK, MOVEBY, HEAVY, DEAD, STUN, TAUNT, NONE
        }

        /// <summary>
        /// Compared against STUN by every To method except ToDead, ToStun and ToTaunt, so a stun
        /// blocks those state changes.
        /// </summary>
        protected CharState m_currentState;

        /// <summary>
        /// Decision layer. UpdateAIStates calls one handler per state except NONE, and the handler
        /// then picks CharState changes.
        /// </summary>
        protected enum AIState
        {
            IDLING,
            PATROLLING,
            PURSUING,
            WAITING,
            ACTION,
            AIDEAD,
            AISTUNNED,
            NONE
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Calls the base class and initializes all values.
        /// </summary>
        public Enemy()
            : base()
        {
            m_slowSpeed = 5f;

            m_quickFX = new QuickFX();
            m_hurtFX = new QuickFX();
        }
        #endregion
        #endregion
        #region Behaviour

        #region AI
        /// <summary>
        /// Initializes the AI of the enemy
        /// </summary>
        protected void InitAI()
        {
            // ToIdle comes before ToIdling so the body state is set even before the AI state
            // changes; ToIdling also calls ToIdle.
            ToIdle();
            ToIdling();
            // Whatever health was loaded before LateInit becomes the maximum.
            m_healthMax = m_health;
        }
        #endregion

        /// <summary>
        /// Shrinks the loaded collision points by 5% along X before the base class builds the
        /// polygon. It then makes a culling box from the same points, widened by 35% along X around
        /// the origin. Example: points at X = ±1 become ±0.95, and the box reaches ±1.2825.
        /// </summary>
        protected override void BuildCollision()
        {
            Vector3[] t_points = new Vector3[4];

            // t_points has four entries, so m_polygonPoints must not have more than four points.
            for (int i = 0; i < m_polygonPoints.Length; i++)
            {
                m_polygonPoints[i].X *= 0.95f;
                t_points[i] = new Vector3(m_polygonPoints[i], 0f);
            }

            base.BuildCollision();

            m_baseBoundingBox = BoundingBox.CreateFromPoints(t_points);
            m_baseBoundingBox.Max.X *= 1.35f;
            m_baseBoundingBox.Min.X *= 1.35f;
        }

        /// <summary>
        /// The waypoint array reference is stored as given. The spawn point is raised by 0.1 on Y.
        /// Call this before LateInit, which places the collider and projectiles at m_position.
        /// </summary>
        public void LoadPath(Vector2 _spawn, Vector2[] _waypoints)
        {
            m_waypoints = _waypoints;
            m_position = _spawn + new Vector2(0f, 0.1f);
        }

        /// <summary>
        /// The order matters: BuildCollision scales m_polygonPoints, CenterCollider then places
        /// those scaled points at m_position, and InitAI needs the loaded health.
        /// </summary>
        protected override void LateInit()
        {
            base.LateInit();
            BuildCollision();
            CenterCollider();
            InitAI();

            // Places every pooled projectile at the spawn position.
            if (m_projectiles[0] != null)
            {
                for (int i = 0; i < m_projectiles.Length; i++)
                {
                    m_projectiles[i].Position = m_position;
                }
            }

            if (IsQuestMob && !m_texture.Name.Contains("Ghost"))
            {
                m_questFX = new QuestMobFX(Global.Game.ScreenManager.Game, Global.Game.content);
                m_questFX.DrawOrder = 450;

                // The emitter is positioned at m_position3d; Update later moves it each frame with
                // the enemy.
                m_questEmitter = new ParticleEmitter(m_questFX, 3f, m_position3d);

                m_questFX.Initialize();
            }
        }

        /// <summary>
        /// Releases the quest effect, both quick effects and every pooled projectile, after the
        /// base class cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            if (m_questFX != null)
            {
                m_questFX.Dispose();
                m_questFX = null;
            }

            m_quickFX.Destroy();
            m_hurtFX.Destroy();

            if (m_projectiles[0] != null)
            {
                for (int i = 0; i < m_projectiles.Length; i++)
                {
                    m_projectiles[i].Destroy();
                }
            }
        }

        /// <summary>
        /// Everything that the enemy needs to update intself.
        /// This includes position, facing, state of the enemy and animation update.
        /// </summary>
        /// <param name="gameTime">Snapshot of the current time</param>
        public override void Update(GameTime gameTime)
        {
            Vector2 PlayerPosition = Global.Game.Player.Position;
            // Measured from the enemy's position, not its collider centre, so the thresholds above
            // are in the same world units as m_position.
            Vector2.DistanceSquared(ref m_position, ref PlayerPosition, out m_distToPlayerSqr);
            m_distToPlayerX = m_position.X > PlayerPosition.X ? m_position.X - PlayerPosition.X : PlayerPosition.X - m_position.X;
            m_distToPlayerY = m_position.Y > PlayerPosition.Y ? m_position.Y - PlayerPosition.Y : PlayerPosition.Y - m_position.Y;


            m_nearEnemy = false;
            m_nearEnemyInfront = false;
            m_nearEnemyInback = false;

            float t_updateDistY = UPDATE_Y_DISTANCE;
            float t_updateDist = UPDATE_DISTANCE;

            // Dead or stunned enemies keep updating 1.5 times farther out, in both the squared and
            // the vertical limit.
            if (m_aiState == AIState.AIDEAD || m_currentState == CharState.STUN)
            {
                t_updateDistY *= 1.5f;
                t_updateDist *= 1.5f;
            }

            m_updatable = m_distToPlayerSqr < t_updateDist && m_distToPlayerY < t_updateDistY;

            // The vertical draw limit depends on which side of the player the enemy is on: 16
            // units when its Y is greater, 14 otherwise.
            if (m_position.Y > PlayerPosition.Y)
            {
                m_drawable = m_distToPlayerSqr < DRAW_DISTANCE && m_distToPlayerY < DRAW_Y_DISTANCE;
            }
            else
            {
                m_drawable = m_distToPlayerSqr < DRAW_DISTANCE && m_distToPlayerY < UPDATE_Y_DISTANCE;
            }

            // For an enemy in draw range, the frustum result replaces both flags. An in-range
            // enemy outside the camera view therefore neither draws nor updates. Out of draw
            // range, the distance-based update flag stands.
            if (m_drawable)
            {
                m_boundingBox = m_baseBoundingBox;
                m_boundingBox.Max += m_position3d;
                m_boundingBox.Min += m_position3d;

                Global.Game.Frustum.Intersects(ref m_boundingBox, out m_drawable);
                m_updatable = m_drawable;
            }

            m_hasUpdated = false;

            // The first frame always updates, so counters and projectiles get set up even for
            // enemies far from the player.
            if (m_updatable || m_firstFrame)
            {
                m_hasUpdated = true;

                if (m_firstFrame)
                {
                    Global.Game.NumEnemiesFirstUpdated++;
                }

                Global.Game.NumEnemiesUpdated++;

                // Fixed-step animation. Example: a DeltaTime of 0.06 adds two steps of 0.025 and
                // leaves 0.01 for the next frame. It is skipped offscreen, while stunned, on the
                // first frame and after the death animation ends.
                if (m_animationController != null && m_drawable && !m_stunned && !m_firstFrame && !m_deathComplete)
                {
                    m_animationTimer += Global.Game.DeltaTime;

                    while (m_animationTimer >= m_animationTime)
                    {
                        m_animationTimer -= m_animationTime;
                        m_animationController.Update(TimeSpan.FromSeconds(m_animationTime), Matrix.Identity);
                    }
                }

                if (!m_stunned)
                {
                    m_updatable = true;

                    m_vecToPlayer = PlayerPosition - m_position;
                    Vector2.Normalize(ref m_vecToPlayer, out m_dirToPlayer);

                    // Restores a collider that was switched off when the enemy left range. Dead or
                    // dashing enemies stay disabled.
                    if (!m_polygon.Enabled && m_aiState != AIState.AIDEAD && m_currentState != CharState.DASH)
                    {
                        m_polygon.Enabled = true;
                    }

                    // Physics and AI wait until after the first frame, and stop once the death
                    // animation is complete.
                    if (!m_firstFrame && !m_deathComplete)
                    {
                        // A dying enemy skips collision and gravity but still runs its state
                        // handlers, so Dead can detect the end of the animation.
                        if (m_currentState != CharState.DEAD)
                        {
                            CheckCollisions();

                            if (!m_onGround)
                            {
                                Gravity();
                            }
                        }

                        // Body state runs before AI state, so an AI transition this frame takes
                        // effect in next frame's body update.
                        UpdateStates();
                        UpdateAIStates();

                        // Per-frame horizontal cap. Example: maxVelocity 8 at DeltaTime 0.016
                        // gives ±0.128, or ±0.256 while m_pushTimer is below m_pushCooldown.
                        m_velocity.X = MathHelper.Clamp(m_velocity.X,
                                                                  -m_maxVelocity * Global.Game.DeltaTime * (m_pushTimer >= m_pushCooldown
                                                                      ? 1
                                                                      : 2),
                                                                  m_maxVelocity * Global.Game.DeltaTime * (m_pushTimer >= m_pushCooldown
                                                                      ? 1
                                                                      : 2));

                        // Throttles the sight raycast and the run animation speed update to once
                        // every m_sightTime seconds.
                        m_sightTimer += Global.Game.DeltaTime;
                        if (m_sightTimer > m_sightTime)
                        {
                            m_sightTimer = 0f;

                            // No sight checks during an action, so m_sightChecked cannot arm a new
                            // action halfway through a sequence.
                            if (m_aiState != AIState.ACTION)
                            {
                                CheckSightPlayer();
                                m_sightChecked = true;
                            }

                            if (m_currentState == CharState.RUN)
                            {
                                // Converts per-frame speed back to units per second. Example:
                                // 0.128 per frame at 0.016 is 8 units/s; times 0.125 gives speed
                                // 1.0. Anything below 0.6 is raised to 0.6.
                                m_animationController.Speed = m_runAnimSpeedMultiplier * (Math.Abs(m_velocity.Length()) / Global.Game.DeltaTime);

                                if (m_animationController.Speed < 0.6f)
                                {
                                    m_animationController.Speed = 0.6f;
                                }
                            }
                        }
                    }

                    if (m_currentState == CharState.DEAD)
                    {
                        m_velocity = Vector2.Zero;
                    }

                    base.Update(gameTime);
                    if (m_questFX != null)
                    {
                        m_questFX.Update(gameTime);
                        m_questEmitter.Update(gameTime, m_position3d);
                    }
                }
            }
            else if (m_polygon.Enabled && m_alive)
            {
                m_polygon.Enabled = false;
                PlayerOutOfSight();
                ToIdle();
                ToIdling();
            }


            // An enemy that does not update keeps no velocity.
            if (!m_updatable)
            {
                m_velocity = Vector2.Zero;
            }

            // Effects run every frame, even offscreen.
            UpdateEffects();

            HasActiveProjectiles = false;
            if (m_projectiles[0] != null)
            {
                for (int i = 0; i < m_projectiles.Length; i++)
                {
                    // A slot is updated while it is in flight or while its trail or particles are
                    // still fading, and on the first frame so every slot gets its initial update.
                    if (m_firstFrame || m_projectiles[i].Enabled || ((m_projectiles[i].TrailRenderer != null && !m_projectiles[i].TrailRenderer.IsEmpty()) || (m_projectiles[i].ParticleEmitter != null && m_projectiles[i].ParticleSystem.IsActive())))
                    {
                        m_projectiles[i].Update(gameTime, m_firstFrame);
                        HasActiveProjectiles = true;
                    }
                }
            }
        }


        #region States

        #region Character States
        /// <summary>
        /// Updates the current Charstate
        /// </summary>
        protected void UpdateStates()
        {
            // Runs the handler for the current body state; JUMP and NONE do nothing here.
            switch (m_currentState)
            {
                case CharState.IDLE:
                    Idle();
                    break;

                case CharState.RUN:
                    Run();
                    break;

                case CharState.SHOOT:
                    Shoot();
                    break;

                case CharState.ATTACK:
                    Attack();
                    break;

                case CharState.DASH:
                    Dash();
                    break;

                case CharState.MOVEBY:
                    MoveBy();
                    break;

                case CharState.HEAVY:
                    Heavy();
                    break;

                case CharState.DEAD:
                    Dead();
                    break;

                case CharState.STUN:
                    Stun();
                    break;
                case CharState.TAUNT:
                    Taunt();
                    break;
            }
        }
        #endregion

        #region AI States
        /// <summary>
        /// Updates the current AI state to determine the next behaviour
        /// </summary>
        protected void UpdateAIStates()
        {
            // Runs the handler for the current AI state; NONE does nothing here.
            switch (m_aiState)
            {
                case AIState.IDLING:
                    Idling();
                    break;

                case AIState.PATROLLING:
                    Patrolling();
                    break;

                case AIState.PURSUING:
                    Pursuing();
                    break;

                case AIState.WAITING:
                    Waiting();
                    break;

                case AIState.ACTION:
                    Action();
                    break;

                case AIState.AIDEAD:
                    AiDead();
                    break;

                case AIState.AISTUNNED:
                    AiStunned();
                    break;
            }
        }
        #endregion
        #endregion

        #region EffectsUpdate

        protected void UpdateEffects()
        {
            m_quickFX.Update();
            m_hurtFX.Update();
        }
        #endregion

        #region CharStateMethods
        /// <summary>
        /// Sets only the body state; the AI state is unchanged.
        /// </summary>
        protected virtual void ToIdle()
        {
            PlayAnimation("Idle", 0.2f, 1f, true, true);
            m_currentState = CharState.IDLE;
        }

        /// <summary>
        /// During an action, an idle body on a non-wait step means that step has nothing left to
        /// run, so the sequence moves on instead of stalling.
        /// </summary>
        protected virtual void Idle()
        {
            SlowDown();
            if (m_aiState == AIState.ACTION && m_actions[m_currentActionID].Attacks[m_currentAttackID].X != 0f)
            {
                NextAction();
            }
        }

        /// <summary>
        /// Refused while stunned. ToPatrolling and ToMoveBy rely on it to start movement.
        /// </summary>
        protected virtual void ToRun()
        {
            if (m_currentState != CharState.STUN)
            {
                PlayAnimation("Walk", 0.1f, 1f, true, true);

                m_currentState = CharState.RUN;
            }
        }

        /// <summary>
        /// Speeds up every frame by m_speed in the facing direction; the clamp in Update limits the
        /// result.
        /// </summary>
        protected virtual void Run()
        {
            m_velocity.X += m_speed * (int)m_movementFacing;

            if (m_isMovingBy)
            {
                // Checks along X only, so both reaching and overshooting the destination end the
                // move-by.
                if ((m_movementFacing == Facing.RIGHT && m_movePosition.X < m_position.X) || (m_movementFacing == Facing.LEFT && m_movePosition.X > m_position.X))
                {
                    m_isMovingBy = false;
                    UpdateFacing(Global.Game.Player.Position);
                    ToIdle();
                    NextAction();
                }
            }
        }

        /// <summary>
        /// Refused while stunned. The charge animation speed is DefChargeTime / ChargeTime, so a
        /// charge of 1 s with a default of 0.5 s plays at half speed and lasts the full second.
        /// </summary>
        protected virtual void ToAttack(int _attack)
        {
            if (m_currentState != CharState.STUN)
            {
                m_currentState = CharState.ATTACK;
                m_attackTimer = 0f;
                m_currentAttack = _attack;
                m_attackCharged = false;
                m_attackHit = false;

                float t_defChargeTimeSpeed = m_attacks[m_currentAttack].DefChargeTime / m_attacks[m_currentAttack].ChargeTime;
                PlayAnimation(m_attacks[m_currentAttack].Animation, 0.1f, t_defChargeTimeSpeed, true, true);

                if (m_attacks[m_currentAttack].Damage > 2)
                {
                    Flash(m_unblockableAmbient);
                }

                AttackStart();
            }
        }

        /// <summary>
        /// Three timed phases: charge, then one hit test, then cooldown. Example: Charge 0.4, Hit
        /// 0.1, CD 0.5 gives the swoosh at 0.4, the hit test at 0.5, and the return to idle with
        /// the next action once the timer passes 1.0.
        /// </summary>
        protected virtual void Attack()
        {
            SlowDown();
            Attack t_attack = m_attacks[m_currentAttack];

            if (m_attackTimer > t_attack.CDTime + t_attack.HitTime + t_attack.ChargeTime)
            {
                ToIdle();
                NextAction();
            }
            else if (m_attackTimer >= t_attack.HitTime + t_attack.ChargeTime && !m_attackHit)
            {
                // Hit shape from the attack data. Its offset X is mirrored by the facing and it is
                // placed at the enemy's position.
                Polygon t_attackPolygon = new Polygon();
                t_attackPolygon.Points.AddRange(t_attack.PolygonPoints);
                t_attackPolygon.BuildEdgesOrdered();
                t_attackPolygon.Offset(new Vector2(t_attack.PolygonOffset.X * (int)m_movementFacing, t_attack.PolygonOffset.Y) + m_position);

                // Slot 0 of the global collider list is used as the player's collider.
                Polygon t_playerCollider = Global.Game.ColliderList[0];
                PolygonCollisionResult r = CollisionDetection.PolygonCollision(ref t_attackPolygon, ref t_playerCollider, ref m_velocity);
                if (r.WillIntersect)
                {
                    Vector3 t_fxOffset = m_attacks[m_currentAttack].FXPosition;

                    t_fxOffset.X = (m_movementFacing == Facing.RIGHT) ? t_fxOffset.X : -t_fxOffset.X;

                    // hitPlayer is the negation of DamageBlock's return value, so the impact
                    // effect and AttackHit run only when DamageBlock returns false.
                    bool hitPlayer = !Global.Game.Player.DamageBlock(t_attack.Damage, m_polygon.Center, (m_position3d + t_fxOffset), true, false);

                    if (hitPlayer)
                    {
                        LaunchQuickFX();
                        AttackHit();
                    }
                }

                // Set even on a miss, so each attack makes exactly one hit test.
                m_attackHit = true;

                // Rescales the animation so its cooldown section lasts CDTime instead of
                // DefCDTime.
                m_animationController.Speed = t_attack.DefCDTime / t_attack.CDTime;
            }
            else if (m_attackTimer >= t_attack.ChargeTime && !m_attackCharged)
            {
                m_attackCharged = true;
                m_animationController.Speed = t_attack.DefHitTime / t_attack.HitTime;

                AttackSwoosh();
            }

            // If the clip ends before the timers do, the enemy loops Idle and turns to the player,
            // but stays in ATTACK until the cooldown ends.
            if (m_animationController.HasFinished)
            {
                PlayAnimation("Idle", 0.2f, 1f, true, true);
                UpdateFacing(Global.Game.Player.Position);
            }

            m_attackTimer += Global.Game.DeltaTime;
        }

        /// <summary>
        /// The target lies on the enemy's side of the player, WantedHeroDistance away, and 0.5
        /// above the enemy. Example: player (0,0), enemy (10,0), distance 4 gives (4, 0.5). If a
        /// blocker stops the probe more than 0.1 units short, action 2 starts instead.
        /// </summary>
        protected virtual void ToDash(int _dash)
        {
            if (m_currentState != CharState.STUN)
            {
                m_dashTarget = Global.Game.Player.Position + Vector2.Normalize(m_position - Global.Game.Player.Position) * m_dashes[_dash].WantedHeroDistance;
                m_dashTarget.Y = m_position.Y + 0.5f;

                Vector2 t_intersect = CheckDashIntersect(m_dashTarget);
                t_intersect.Y = m_dashTarget.Y;

                if (Vector2.DistanceSquared(t_intersect, m_dashTarget) < 0.010000001f)
                {
                    m_currentState = CharState.DASH;
                    m_attackTimer = 0f;
                    m_currentAttack = _dash;

                    m_attackCharged = false;
                    m_attackHit = false;

                    PlayAnimation("Dash", 0.1f, 1f, true, true);
                    UpdateFacing(Global.Game.Player.Position);

                    DashStart();
                }
                else
                {
                    ToAction(2);
                }
            }
        }

        /// <summary>
        /// Uses the Def times directly, without the scaling that attacks and shots apply. DashHit
        /// jumps the timer to the end of the hit phase when it arrives, which starts the cooldown.
        /// </summary>
        protected virtual void Dash()
        {
            Dash t_dash = m_dashes[m_currentAttack];

            SlowDown();

            if (m_attackTimer > t_dash.DefCDTime + t_dash.DefHitTime + t_dash.DefChargeTime)
            {
                ToIdle();
                NextAction();
                m_attackTimer += Global.Game.DeltaTime;
            }
            else if (m_attackTimer >= t_dash.DefChargeTime)
            {
                if (m_attackCharged && !m_attackHit)
                {
                    DashHit(t_dash);
                }
                else if (!m_attackCharged)
                {
                    DashChargeEnd(t_dash);
                }
            }

            m_attackTimer += Global.Game.DeltaTime;
        }

        /// <summary>
        /// Recomputes the target at the end of the charge, because the player may have moved. It
        /// cuts the target short at the first blocker and pulls it back 3 units toward the enemy.
        /// Example: start (10,0), blocked target (4,0), final target (7,0), length 3.
        /// </summary>
        protected virtual void DashChargeEnd(Dash _dash)
        {
            m_attackCharged = true;

            Vector2 t_intersect = new Vector2(99999f, 99999f);

            m_dashLerpValue = 0f;
            m_dashStart = m_position;

            m_dashTarget = Global.Game.Player.Position + Vector2.Normalize(m_position - Global.Game.Player.Position) * _dash.WantedHeroDistance;

            if (m_dashTargetEnabledAxes.Y == 0f)
            {
                m_dashTarget.Y = m_position.Y;
            }

            t_intersect = CheckDashIntersect(m_dashTarget);
            t_intersect.Y = m_dashTarget.Y;

            m_dashTarget = t_intersect;


            Vector2 t_length = m_dashTarget - m_position;
            m_dashTarget -= Vector2.Normalize(t_length) * 3f;
            t_length = m_dashTarget - m_position;
            m_dashLength = t_length.Length();

            DashSwoosh();
        }

        /// <summary>
        /// Advances along the dash by (DashSpeed + 2·length) / length per second. Example:
        /// DashSpeed 10 and length 3 give about 5.33 per second, so the dash takes about 0.19 s. It
        /// moves the collider by the same step and damages the player if the swept shape touches
        /// them.
        /// </summary>
        protected virtual void DashHit(Dash _dash)
        {
            m_velocity = Vector2.Zero;

            Vector2 oldPos = m_position;

            m_dashLerpValue += Global.Game.DeltaTime * (_dash.DashSpeed + 2f * m_dashLength) * 1f / m_dashLength;

            if (m_dashLerpValue >= 1f)
            {
                m_dashLerpValue = 1f;
                m_velocity.X = 0f;
                m_velocity.Y = 0f;
                // Sets the timer to the end of the hit phase, so the next Dash call is already in
                // the cooldown.
                m_attackTimer = _dash.DefHitTime + _dash.DefChargeTime;
                PlayAnimation("Idle", 0.3f, 1f, true, true);
                m_attackHit = true;
            }

            m_position = Vector2.Lerp(m_dashStart, m_dashTarget, m_dashLerpValue);
            Vector2 t_diff = m_position - oldPos;
            m_polygon.Offset(t_diff);

            Polygon t_attackPolygon = new Polygon();
            float t_offset = 2.5f * (int)m_movementFacing;

            // A swept quad 4 units tall, from the previous position to 2.5 units ahead of the new
            // one in the facing direction, so a fast step cannot skip past the player.
            t_attackPolygon.Points.Add(m_position + new Vector2(t_offset, 0f));
            t_attackPolygon.Points.Add(m_position + new Vector2(t_offset, 4f));
            t_attackPolygon.Points.Add(oldPos + new Vector2(0f, 4f));
            t_attackPolygon.Points.Add(oldPos);

            t_attackPolygon.BuildEdgesOrdered();

            Polygon t_playerCollider = Global.Game.ColliderList[0];
            Vector2 t_noVelocity = Vector2.Zero;

            PolygonCollisionResult r = new PolygonCollisionResult();
            r.WillIntersect = false;

            r = CollisionDetection.PolygonCollision(ref t_attackPolygon, ref t_playerCollider, ref t_noVelocity);


            // Dashes with zero damage still move, but never hurt the player or call the DashHit
            // hook.
            if (r.WillIntersect && _dash.Damage > 0)
            {
                Global.Game.Player.DamageBlock(_dash.Damage, m_position, m_position3d, true, false);
                DashHit();
            }
        }

        /// <summary>
        /// Refused while stunned. The enemy aims at the player's centre only when it already faces
        /// the player; otherwise it aims at a point 5 units ahead of its own centre.
        /// </summary>
        protected virtual void ToShoot(int _attack)
        {
            if (m_currentState != CharState.STUN)
            {
                m_currentState = CharState.SHOOT;
                m_attackTimer = 0f;
                m_currentAttack = _attack;
                m_attackCharged = false;
                m_attackHit = false;

                float t_defChargeTimeSpeed = m_shots[m_currentAttack].DefChargeTime / m_shots[m_currentAttack].ChargeTime;

                if (m_movementFacing == Facing.RIGHT && m_dirToPlayer.X > 0f)
                {
                    m_shootTarget = Global.Game.Player.Polygon.Center;
                }
                else if (m_movementFacing == Facing.LEFT && m_dirToPlayer.X < 0f)
                {
                    m_shootTarget = Global.Game.Player.Polygon.Center;
                }
                else
                {
                    m_shootTarget = m_polygon.Center + new Vector2((int)m_movementFacing * 5f, 0f);
                }

                PlayAnimation(m_shots[m_currentAttack].Animation, 0.1f, t_defChargeTimeSpeed, true, true);

                if (m_shots[m_currentAttack].Damage > 2)
                {
                    Flash(m_unblockableAmbient);
                }

                ShootStart();
            }
        }

        /// <summary>
        /// Same three timed phases as Attack. On release it fires ProjectileCount projectiles, as a
        /// fan of angles when AddAngle is non-zero, otherwise as a row of targets spaced by
        /// AddOffset.X.
        /// </summary>
        protected virtual void Shoot()
        {
            SlowDown();
            Shot t_shot = m_shots[m_currentAttack];

            if (m_attackTimer > t_shot.CDTime + t_shot.HitTime + t_shot.ChargeTime)
            {
                ToIdle();
                NextAction();
            }
            else if (m_attackTimer >= t_shot.HitTime + t_shot.ChargeTime && !m_attackHit)
            {
                Vector2 t_facingDir = Vector2.Normalize(m_shootTarget - (m_position + t_shot.ProjectileStartOffset));

                Matrix t_matrix = Matrix.Identity;

                float t_differenceAngle = 0f;
                Vector2 t_differenceYonLine = Vector2.Zero;
                Vector2 t_offsetPerShot = new Vector2(t_shot.AddOffset.X, 0f);

                #region Offset Calc
                // Pre-rotates by AddAngle·(count−1) degrees; each shot then rotates back by
                // AddAngle before it fires. Example: AddAngle 10 and three shots give +10, 0 and
                // −10 degrees.
                if (t_shot.AddAngle != 0f)
                {
                    t_differenceAngle = t_shot.AddAngle * (t_shot.ProjectileCount - 1) * 0.5f;

                    t_matrix = Matrix.CreateFromYawPitchRoll(0f, 0f, MathHelper.ToRadians(t_differenceAngle * 2f));
                    Vector2.Transform(ref t_facingDir, ref t_matrix, out t_facingDir);

                    t_matrix = Matrix.CreateFromYawPitchRoll(0f, 0f, MathHelper.ToRadians(-t_shot.AddAngle));
                }
                else if (t_offsetPerShot != Vector2.Zero)
                {
                    // Spreads targets evenly around m_shootTarget. Example: AddOffset.X 2 and
                    // three shots give offsets −2, 0 and +2.
                    t_differenceYonLine = -t_offsetPerShot * (t_shot.ProjectileCount - 1) * 0.5f;
                }
                #endregion

                for (int i = 0; i < t_shot.ProjectileCount; i++)
                {

                    #region Control Point calc
                    // Fanned shots get three control points; targeted shots get a fourth point
                    // past the target.
                    Vector2[] t_controlPoints;
                    if (t_shot.AddAngle != 0f)
                    {
                        t_controlPoints = new Vector2[3];
                    }
                    else
                    {
                        t_controlPoints = new Vector2[4];
                    }

                    t_controlPoints[0] = m_position + t_shot.ProjectileStartOffset;

                    if (t_shot.AddAngle != 0f)
                    {
                        Vector2.Transform(ref t_facingDir, ref t_matrix, out t_facingDir);

                        // t_facingDir has unit length, so this end point only sets the direction,
                        // one unit from the start.
                        t_controlPoints[2] = t_controlPoints[0] + t_facingDir;
                    }
                    else
                    {
                        t_controlPoints[2] = m_shootTarget + t_differenceYonLine + t_offsetPerShot * i;
                    }

                    Vector2 t_startToEnd = t_controlPoints[2] - t_controlPoints[0];
                    // The middle point sits 70% of the way to the end point unless
                    // ProjectileHeight lifts it.
                    t_controlPoints[1] = t_controlPoints[0] + t_startToEnd * 0.7f;

                    if (t_shot.ProjectileHeight != 0f)
                    {
                        // Raises the middle point to 1.6 × ProjectileHeight above the enemy, plus
                        // AddOffset.Y for each shot index.
                        t_controlPoints[1].Y = m_position.Y + t_shot.ProjectileHeight * 1.6f + t_shot.AddOffset.Y * i;
                    }

                    if (t_shot.AddAngle == 0f)
                    {
                        // Extra point 8 units below the target, shifted on in X by half the gap
                        // between the middle point and the target.
                        t_controlPoints[3] = t_controlPoints[2];
                        t_controlPoints[3].Y -= 8f;
                        t_controlPoints[3].X += (t_controlPoints[2].X - t_controlPoints[1].X) * 0.5f;
                    }
                    #endregion

                    // Overwrites the slot whether or not its previous projectile is still in
                    // flight.
                    m_projectiles[m_currentProjectile].Shoot(t_controlPoints, t_shot.ProjectileSpeed, t_shot.Damage);
                    m_currentProjectile++;
                    if (m_currentProjectile >= m_projectiles.Length)
                    {
                        m_currentProjectile = 0;
                    }
                }

                m_attackHit = true;
                m_animationController.Speed = t_shot.DefCDTime / t_shot.CDTime;
            }
            else if (m_attackTimer >= t_shot.ChargeTime && !m_attackCharged)
            {
                m_attackCharged = true;
                m_animationController.Speed = t_shot.DefHitTime / t_shot.HitTime;
                ShootSwoosh();
            }

            m_attackTimer += Global.Game.DeltaTime;
        }

        /// <summary>
        /// Mirrors the move vector when facing left and cuts the destination at the first blocker
        /// along the ray from the collider centre. It then faces the destination and starts running
        /// with m_isMovingBy set.
        /// </summary>
        protected virtual void ToMoveBy(int _attack)
        {
            if (m_currentState != CharState.STUN)
            {
                UpdateFacing(Global.Game.Player.Position);

                Vector2 t_vec = m_moveBy[_attack].MoveVector;

                if (m_movementFacing == Facing.LEFT)
                {
                    t_vec.X *= -1;
                }

                m_currentState = CharState.MOVEBY;
                m_currentAttack = _attack;
                m_movePosition = m_position + t_vec;

                RayCastResult r = CollisionDetection.RayCast(m_polygon.Center, m_movePosition, Global.Game.ColliderList, m_movementBlockers, (int)ID);

                m_movePosition = r.IntersectPoint;

                UpdateFacing(m_movePosition);
                m_isMovingBy = true;

                // ToRun switches the body state to RUN, so Run's X check ends the move.
                ToRun();
            }
        }

        protected virtual void MoveBy()
        {
            // Ends the move within 1 unit, because the squared distance is compared against 1.
            if (Vector2.DistanceSquared(m_position, m_movePosition) < 1f)
            {
                ToIdle();
                NextAction();
            }
        }

        protected virtual void ToHeavy()
        {
            if (m_currentState != CharState.STUN)
            {
                m_currentState = CharState.HEAVY;
            }
        }

        /// <summary>
        /// Empty hook for heavy behaviour in subclasses.
        /// </summary>
        protected virtual void Heavy()
        {

        }

        /// <summary>
        /// Reward and quest calls read the collider centre first; only then is the collider shifted
        /// away by m_polygonDeadOffset.
        /// </summary>
        protected virtual void ToDead()
        {
            m_currentState = CharState.DEAD;
            PlayAnimation("Death", 0.01f, 1f, true, true);
            m_gravityForce = 0f;
            m_velocity = Vector2.Zero;

            Global.Game.Player.CheckHealthPickup(Bounty, m_polygon.Center3d);
            Global.Game.ModDied(MobID);
            Global.QuestManager.UpdateTrackedQuest(MobID, Quest.QuestType.KILL);
            Global.QuestManager.UpdateBounty(Bounty);
            m_polygon.Offset(m_polygonDeadOffset);
        }

        /// <summary>
        /// Within 50 ms of the end of the Death clip, it replays Death with zero arguments and
        /// marks death complete. That stops further animation and physics in Update.
        /// </summary>
        protected virtual void Dead()
        {
            TimeSpan t_time = m_animationController.Time;

            if (t_time.TotalMilliseconds >= (m_animationController.AnimationClip.Duration.TotalMilliseconds - 50) &&
                m_animationController.AnimationClip.Name == "Death")
            {
                PlayAnimation("Death", 0f, 0f, true, false);
                m_deathComplete = true;
            }

            SlowDown();
            m_velocity = Vector2.Zero;
        }

        protected virtual void ToStun()
        {
            m_currentState = CharState.STUN;
        }

        protected virtual void Stun()
        {
            SlowDown();
        }

        protected virtual void ToTaunt()
        {
            PlayAnimation("Taunt", 0.3f, 1f, true, true);
            m_currentState = CharState.TAUNT;
        }

        protected virtual void Taunt()
        {
            SlowDown();
        }
        #endregion

        #region AIStateMethods
        protected virtual void ToIdling()
        {
            m_aiState = AIState.IDLING;
            ToIdle();
            m_idleTimer = 0f;
        }

        /// <summary>
        /// Requires a non-empty m_waypoints, since ToPatrolling indexes it right after
        /// NextWaypoint.
        /// </summary>
        protected virtual void Idling()
        {
            m_idleTimer += Global.Game.DeltaTime;

            if (m_idleTimer >= m_idleTime)
            {
                m_idleTimer = 0f;
                NextWaypoint();
                ToPatrolling();
            }
        }

        /// <summary>
        /// Faces the current waypoint before running, because Run moves only along the facing.
        /// </summary>
        protected virtual void ToPatrolling()
        {
            m_aiState = AIState.PATROLLING;
            UpdateFacing(m_waypoints[m_currentWaypoint]);
            ToRun();
        }

        protected virtual void Patrolling()
        {
            if (Vector2.DistanceSquared(m_position, m_waypoints[m_currentWaypoint]) < WAYSWITCH_DISTANCE)
            {
                ToIdling();
            }
        }

        protected virtual void ToPursuing()
        {
            m_aiState = AIState.PURSUING;
        }

        /// <summary>
        /// Empty hook; subclasses choose their pursuit behaviour here.
        /// </summary>
        protected virtual void Pursuing()
        {
        }

        protected virtual void ToWaiting(float _time)
        {
            m_aiState = AIState.WAITING;
            ToIdle();
            m_waitTimer = 0f;
            m_waitTime = _time;
        }

        /// <summary>
        /// Returns to PURSUING once the wait time has passed.
        /// </summary>
        protected virtual void Waiting()
        {
            m_waitTimer += Global.Game.DeltaTime;

            if (m_waitTimer >= m_waitTime)
            {
                m_waitTimer = 0f;
                ToPursuing();
            }
        }

        /// <summary>
        /// Ignored until a sight check has run since the last action. Update never runs sight
        /// checks during ACTION, so actions cannot restart themselves back to back.
        /// </summary>
        protected virtual void ToAction(int _action)
        {
            if (m_sightChecked)
            {
                UpdateFacing(Global.Game.Player.Position);
                m_sightChecked = false;
                m_aiState = AIState.ACTION;
                m_currentActionID = _action;
                m_currentAttackID = -1;
                NextAction();
            }
        }

        /// <summary>
        /// Step kinds by X: 0 waits Y seconds, 1 attacks, 2 shoots, 3 dashes, 4 moves by, each
        /// using Y as an index. Example: [(1,0), (0,1.5), (2,1)] attacks with 0, waits 1.5 s, fires
        /// shot 1, then pursues.
        /// </summary>
        protected virtual void NextAction()
        {
            m_currentAttackID++;

            if (m_currentAttackID < m_actions[m_currentActionID].Attacks.Length)
            {
                Vector2 t_att = m_actions[m_currentActionID].Attacks[m_currentAttackID];

                switch ((int)t_att.X)
                {
                    case 0:
                        m_waitActionTimer = 0f;
                        m_waitActionTime = t_att.Y;
                        break;

                    case 1:
                        ToAttack((int)t_att.Y);
                        break;

                    case 2:
                        ToShoot((int)t_att.Y);
                        break;

                    case 3:
                        ToDash((int)t_att.Y);
                        break;

                    case 4:
                        ToMoveBy((int)t_att.Y);
                        break;
                }
            }
            else
            {
                ToPursuing();
            }
        }

        /// <summary>
        /// Only wait steps are timed here; other steps advance when their body-state handlers call
        /// NextAction.
        /// </summary>
        protected virtual void Action()
        {
            if (m_actions[m_currentActionID].Attacks[m_currentAttackID].X == 0f)
            {
                m_waitActionTimer += Global.Game.DeltaTime;

                if (m_waitActionTimer >= m_waitActionTime)
                {
                    NextAction();
                }
            }
        }

        protected virtual void ToAiDead()
        {
            m_aiState = AIState.AIDEAD;
            ToDead();
        }

        /// <summary>
        /// Empty hook for subclasses while dead.
        /// </summary>
        protected virtual void AiDead()
        {

        }

        protected virtual void ToAiStunned()
        {
            m_aiState = AIState.AISTUNNED;
        }

        /// <summary>
        /// Empty hook for subclasses while stunned.
        /// </summary>
        protected virtual void AiStunned()
        {

        }
        #endregion



        #region DrawUpdate
        /// <summary>
        /// Projectiles are drawn even when the enemy is culled, so shots already fired stay
        /// visible. The enemy draws only if Update ran it this frame.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (m_projectiles[0] != null)
            {
                for (int i = 0; i < m_projectiles.Length; i++)
                {
                    if (m_firstFrame || m_projectiles[i].Enabled || ((m_projectiles[i].TrailRenderer != null && !m_projectiles[i].TrailRenderer.IsEmpty()) || (m_projectiles[i].ParticleEmitter != null && m_projectiles[i].ParticleSystem.IsActive())))
                    {
                        m_projectiles[i].Draw(gameTime, m_firstFrame);
                    }
                }
            }

            if (m_hasUpdated)
            {
                if (m_drawable)
                {
                    base.Draw(gameTime);
                }

                if (m_firstFrame)
                {
                    m_firstFrame = false;
                }

                // Clears the flag so the next Update has to set it again.
                m_updatable = false;
            }
        }

        public override void DrawAdditive(GameTime gameTime)
        {
            base.DrawAdditive(gameTime);

            // Compares the unsquared length of the last vector to the player against
            // DRAW_DISTANCE, or always draws on the first frame.
            if (m_vecToPlayer.Length() < DRAW_DISTANCE || m_firstFrame)
            {
                m_quickFX.Draw();
                m_hurtFX.Draw();
            }

            if (m_projectiles[0] != null)
            {
                for (int i = 0; i < m_projectiles.Length; i++)
                {
                    m_projectiles[i].DrawAdditive(gameTime, m_firstFrame);
                }
            }

            if (m_questFX != null)
            {
                // The quest effect gets the current view and projection before it draws.
                m_questFX.SetCamera(Global.Game.View, Global.Game.Projection);
                m_questFX.Draw(gameTime);
            }
        }
        #endregion
        #endregion

        #region Getter / Setter

        /// <summary>
        /// Maps to the velocity cap, not to the per-frame speed-up m_speed.
        /// </summary>
        public float MoveSpeed
        {
            get { return m_maxVelocity; }
            set { m_maxVelocity = value; }
        }

        public SkinnedModel Model
        {
            get { return m_model; }
            set { m_model = value; }
        }
        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public bool IsFirstFrame
        {
            get { return m_firstFrame; }
        }

        public Attack[] Attacks
        {
            get { return m_attacks; }
            set { m_attacks = value; }
        }

        public Dash[] Dashes
        {
            get { return m_dashes; }
            set { m_dashes = value; }
        }

        public Shot[] Shots
        {
            get { return m_shots; }
            set { m_shots = value; }
        }

        public MoveBy[] MoveByes
        {
            get { return m_moveBy; }
            set { m_moveBy = value; }
        }

        public XMLGameLibrary.Action[] Actions
        {
            get { return m_actions; }
            set { m_actions = value; }
        }

        /// <summary>
        /// Base version only sets the flag; CheckSightPlayer calls it only when the player first
        /// comes into sight.
        /// </summary>
        public virtual void PlayerInSight()
        {
            m_playerInSight = true;
        }

        /// <summary>
        /// Also called when the enemy leaves update range.
        /// </summary>
        public virtual void PlayerOutOfSight()
        {
            m_playerInSight = false;
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// Bursts 20 quest particles, stops the emitter, and then sets the AI state to dead, which
        /// also runs ToDead.
        /// </summary>
        public override void Die()
        {
            base.Die();
            if (m_questEmitter != null)
            {
                m_questEmitter.Emit(20);
                m_questEmitter.Enabled = false;
            }
            ToAiDead();
        }
        /// <summary>
        /// Sets only the m_stunned flag that freezes Update; it is separate from CharState.STUN.
        /// </summary>
        public void Stun(bool _stun)
        {
            m_stunned = _stun;
        }

        /// <summary>
        /// Places and starts the hurt effect for every MobID except 301004.
        /// </summary>
        public void LaunchHurtFX(Vector3 _pos, Vector3 _rotation)
        {
            if (MobID != 301004)
            {
                m_hurtFX.Position = _pos;
                m_hurtFX.Rotation = _rotation;
                m_hurtFX.Start();
            }
        }

        /// <summary>
        ///  If Enemy is not AIState.AIDEAD the Enemy is not already dead and can take damage.
        /// </summary>
        /// <param name="_damage"> Delivered Damage </param>
        public override void Damage(int _damage)
        {
            if (m_aiState != AIState.AIDEAD)
            {
                base.Damage(_damage);
            }
        }

        protected virtual void CheckSightPlayer()
        {
            Vector2 t_distanceToPlayer = Vector2.Zero;

            // The sight ray points at the player but stops at the sight range, or at the longer
            // pursue range while PURSUING.
            if (m_aiState != AIState.PURSUING)
            {
                t_distanceToPlayer = m_polygon.Center + (m_dirToPlayer * m_sightRange);
            }
            else
            {
                t_distanceToPlayer = m_polygon.Center + (m_dirToPlayer * m_pursueRange);
            }

            RayCastResult l_result = CollisionDetection.RayCast(m_polygon.Center, t_distanceToPlayer, Global.Game.ColliderList, m_visionBlockers);

            // The player counts as seen only when the first vision blocker the ray hits is tagged
            // Player; level geometry in between hides them.
            if (l_result.Intersect && Global.Game.ColliderList[l_result.PolygonID].Tag == "Player")
            {
                if (!m_playerInSight)
                {
                    PlayerInSight();
                }
            }
            else if (m_playerInSight)
            {
                PlayerOutOfSight();
            }
        }

        /// <summary>
        /// Wraps to 0, so waypoints are visited in a loop.
        /// </summary>
        protected void NextWaypoint()
        {
            m_currentWaypoint++;

            if (m_currentWaypoint >= m_waypoints.Length)
            {
                m_currentWaypoint = 0;
            }
        }

        /// <summary>
        /// Places the local collision points at m_position; m_polygon.Points must have at least as
        /// many entries.
        /// </summary>
        protected void CenterCollider()
        {
            for (int i = 0; i < m_polygonPoints.Length; i++)
            {
                m_polygon.Points[i] = m_polygonPoints[i] + m_position;
            }
        }

        /// <summary>
        /// Returns true when already facing the target, false after turning. Equal X counts as
        /// left.
        /// </summary>
        protected bool UpdateFacing(Vector2 _position)
        {
            if (_position.X - m_position.X > 0f)
            {
                if (m_movementFacing != Facing.RIGHT)
                {
                    ChangeDirection(Facing.RIGHT);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (m_movementFacing != Facing.LEFT)
                {
                    ChangeDirection(Facing.LEFT);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts at the attack's FX offset, mirrored by facing, and moves it halfway toward the
        /// player's centre, between the blow and the target.
        /// </summary>
        protected void LaunchQuickFX()
        {
            Vector3 t_offset = m_attacks[m_currentAttack].FXPosition;
            t_offset.X = (m_movementFacing == Facing.RIGHT) ? t_offset.X : -t_offset.X;
            Vector3 t_position = m_position3d + t_offset;

            t_position += (Global.Game.Player.Polygon.Center3d - t_position) * 0.5f;

            // A quarter turn about X.
            m_quickFX.Rotation = new Vector3(MathHelper.PiOver2, m_attacks[m_currentAttack].FXAngle, 0f);
            m_quickFX.Position = t_position;
            m_quickFX.Start();
        }

        /// <summary>
        /// Decides whether the other enemy is in front of or behind this one, relative to its
        /// facing. A pursuer with both the enemy and the player in front waits 2 s. A move-by stops
        /// and goes to the next step. A patroller goes back to idling.
        /// </summary>
        protected override void NearEnemy(Enemy _enemy)
        {
            base.NearEnemy(_enemy);
            m_nearEnemy = true;
            bool t_inFront = false;
            bool t_playerInFront = false;

            if (m_movementFacing == Facing.LEFT)
            {
                if (_enemy.Position.X < m_position.X)
                {
                    t_inFront = true;
                }

                if (Global.Game.Player.Position.X < m_position.X)
                {
                    t_playerInFront = true;
                }
            }
            else
            {
                if (_enemy.Position.X > m_position.X)
                {
                    t_inFront = true;
                }

                if (Global.Game.Player.Position.X > m_position.X)
                {
                    t_playerInFront = true;
                }
            }

            if (t_inFront)
            {
                if (t_playerInFront && m_aiState == AIState.PURSUING)
                {
                    ToWaiting(2f);
                }
                else if (m_currentState == CharState.MOVEBY)
                {
                    ToIdle();
                    NextAction();
                }
                else if (m_aiState == AIState.PATROLLING)
                {
                    ToIdling();
                }

                m_nearEnemyInfront = true;
            }
            else
            {
                m_nearEnemyInback = true;
            }
        }

        /// <summary>
        /// Casts five parallel rays at heights 0.2, 1.01, 1.82, 2.63 and 3.44 above the enemy, and
        /// keeps the nearest hit. The returned Y comes from whichever ray hit, so callers overwrite
        /// it.
        /// </summary>
        protected Vector2 CheckDashIntersect(Vector2 _target)
        {
            Vector2 t_targetPoint = _target;
            DashCastResult t_intersectStruct;

            for (int i = 0; i < 5; i++)
            {
                Vector2 t_caster = new Vector2(m_position.X, m_position.Y + 0.81f * i + 0.2f);
                Vector2 t_testTarget = t_targetPoint + new Vector2(0f, 0.81f * i + 0.2f);

                t_intersectStruct = DashCast(t_caster, new Vector2(_target.X, _target.Y + 0.81f * i + 0.2f), true);

                if (Vector2.DistanceSquared(t_caster, t_intersectStruct.intersectionPoint) < Vector2.DistanceSquared(t_caster, t_testTarget))
                {
                    t_targetPoint = t_intersectStruct.intersectionPoint;
                }
            }

            return t_targetPoint;
        }


        /// <summary>
        /// Empty hooks called at each stage of an attack, shot or dash, for subclasses to add
        /// sounds or effects.
        /// </summary>
        protected virtual void AttackStart() { }
        protected virtual void AttackSwoosh() { }
        protected virtual void AttackHit() { }
        protected virtual void ShootStart() { }
        protected virtual void ShootSwoosh() { }
        protected virtual void ShootHit() { }
        protected virtual void DashStart() { }
        protected virtual void DashSwoosh() { }
        protected virtual void DashHit() { }

        /// <summary>
        /// Finds the nearest hit along the segment among Level and Enemy colliders, and Player ones
        /// when asked. It skips the collider at index ID, this enemy's own. A hit is kept only when
        /// it is closer to _point1 than the best so far, which starts at _point2.
        /// </summary>
        protected override DashCastResult DashCast(Vector2 _point1, Vector2 _point2, bool _includePlayer)
        {
            DashCastResult intersectObject = new DashCastResult();
            Vector2 intersectionPoint = _point2;
            Vector2 t_intersect = intersectionPoint;

            for (int i = 0; i < Global.Game.ColliderList.Count; i++)
            {
                if (ID != i)
                {
                    if (Global.Game.ColliderList[i].Tag == "Level" ||
                        Global.Game.ColliderList[i].Tag == "Enemy" ||
                        (_includePlayer && Global.Game.ColliderList[i].Tag == "Player"))
                    {
                        t_intersect = CollisionDetection.Intersect(_point1, _point2, Global.Game.ColliderList[i]);

                        if (Vector2.DistanceSquared(_point1, t_intersect) < Vector2.DistanceSquared(_point1, intersectionPoint))
                        {
                            intersectionPoint = t_intersect;
                        }
                    }
                }
            }

            // Reports an intersection whenever the best point moved off _point2.
            intersectObject.intersect = (intersectionPoint != _point2);
            intersectObject.intersectionPoint = intersectionPoint;

            return intersectObject;
        }
        #endregion
    }
}
