/*
 * Drives a flying enemy that steers toward a changing move target and switches between hovering,
 * melee lunges and multi-leg dashes at the player. Each Update turns the vector to m_moveTarget
 * into a unit direction and splits the speed limit between the axes by its components; Run, Attack
 * and MoveBy push velocity along it. Pursuing picks a hover point, a melee action or a dash
 * depending on distance, height difference and whether the player lies in a forward cone. A dash
 * is timed by m_attackTimer through charge, target selection, one or more lerped legs, and a
 * cooldown. A few MobID values change behavior: one respawns at fixed points instead of dying, one
 * tightens its ranges, and one skips base damage handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Evnelio.Physics;
using System;
using System.Collections.Generic;
using XMLGameLibrary;

namespace Evnelio
{
    class FluffyFly : Enemy
    {
        protected int m_default_health = 15;
        /// <summary>
        /// Hover offset from the player used by Pursuing. Its X sign is flipped depending on which
        /// side the player is.
        /// </summary>
        protected Vector2 m_moveOffset = new Vector2(4, 4);
        protected Vector2 m_direction;
        protected Vector2 m_moveTarget;
        protected float m_maxYVelocity;
        protected float m_defaultMaxVelocity;
        /// <summary>
        /// Seconds before the end of the charge at which the DashChargeEnd animation starts. With
        /// DefChargeTime 2 it starts at 0.5 s. With a charge shorter than 1.5 s the start is
        /// negative, so it plays on the first Dash frame.
        /// </summary>
        protected const float DASH_CHARGE_END_DURATION = 1.5f;
        /// <summary>
        /// DashPossible applies this on both sides of the facing direction.
        /// </summary>
        protected const float DASH_ANGLE = 1.2217f; //70 deg, cone of vision
        protected Dash m_currentDash;
        protected float m_dashChargeEndAnimStart;
        protected bool m_dashChargeEndAnimStarted;
        /// <summary>
        /// Completed dash legs in the current dash. Zero means the outward leg toward the player;
        /// later legs head back to the previous start point.
        /// </summary>
        protected int m_dashAmount;
        /// <summary>
        /// Set once a leg has damaged the player, and cleared when the next leg launches, so each
        /// leg damages at most once.
        /// </summary>
        protected bool m_dashHit;
        protected SoundEffect m_sfxDash;
        protected SoundEffect m_sfxDeath;
        protected SoundEffect m_sfxWing;
        protected SoundEffect m_sfxStab;
        /// <summary>
        /// m_soundTime is the wing clip's length, so flaps play back to back while m_flapSound is
        /// set. The timer starts full, so the first flap plays at once.
        /// </summary>
        protected float m_soundTime;
        protected float m_soundTimer;
        protected bool m_flapSound;


        protected YFacing m_yFacing = YFacing.DOWN;
        /// <summary>
        /// Reuses the Character.Facing values; UpdateYFacing sets it from a position's height.
        /// </summary>
        protected enum YFacing
        {
            DOWN = (int)Character.Facing.LEFT,
            UP = (int)Character.Facing.RIGHT
        }


        protected bool m_phasing = false;
        protected int m_phase;
        protected PhasingFlyFX m_phasingFlyFX;
        /// <summary>
        /// Points a phasing fly is moved to on successive Die calls; m_phase indexes the next one.
        /// </summary>
        protected Vector2[] m_phases = new Vector2[2];


        public FluffyFly()
        {
            m_health = m_default_health;
            m_runAnimSpeedMultiplier = 0.2f;
            m_shortDistance = 2.5f;
            m_longDistance = 9;
            // Flying enemies ignore gravity.
            m_gravityForce = 0;
            // Multiplied into the dash target in DashChargeEnd; (1,1) keeps both axes.
            m_dashTargetEnabledAxes = new Vector2(1, 1);
            m_sightRange = 10;
            m_pursueRange = 13;
        }

        protected override void LoadSounds()
        {
            m_sfxDash = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_monster_slash");
            m_sfxDeath = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_fly_death");
            m_sfxWing = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_fly_dash");
            m_sfxStab = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_monster_stab");

            m_soundTime = (float)m_sfxWing.Duration.TotalSeconds;
            m_soundTimer = m_soundTime;
        }

        protected override void LateInit()
        {
            base.LateInit();
            // Captured after base.LateInit so it holds the base maximum. Update rescales
            // m_maxVelocity from this every frame; without it the scaling would compound.
            m_defaultMaxVelocity = m_maxVelocity;

            // This MobID turns on phasing with two fixed respawn points.
            if (MobID == 999999)
            {
                m_phasing = true;
                m_phases[0] = new Vector2(48, -101);
                m_phases[1] = new Vector2(32, -107);
                m_phase = 0;
                m_phasingFlyFX = new PhasingFlyFX();
            }

            else if (MobID == 302011)
            {
                // This MobID pursues from a shorter range with a smaller hover offset.
                m_longDistance = 5;
                m_moveOffset = new Vector2(3, 3);
            }
        }

        public override void Destroy()
        {
            if (m_phasingFlyFX != null)
            {
                m_phasingFlyFX.Destroy();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (m_aiState != AIState.AIDEAD)
            {
                // Limits vertical speed to the per-frame cap. The cap comes from the previous
                // frame's direction, because it is recomputed below.
                m_velocity.Y = MathHelper.Clamp(m_velocity.Y, -(m_maxYVelocity) * Global.Game.DeltaTime, m_maxYVelocity * Global.Game.DeltaTime);
            }

            if (m_updatable)
            {
                if (m_aiState != AIState.AIDEAD)
                {
                    m_direction = m_moveTarget - m_position;
                    // Normalizing a zero vector would give NaN. At the target the direction stays
                    // zero, so both axis caps become 0.
                    if (m_direction != Vector2.Zero) m_direction = Vector2.Normalize(m_direction);

                    // The speed limit is split by the direction's components. With a default of 5
                    // and direction (0.6, 0.8), the Y cap is 4 and the X cap is 3.
                    m_maxYVelocity = m_defaultMaxVelocity * Math.Abs(m_direction.Y);
                }

                

                // This runs even in AIDEAD, reusing the last direction.
                m_maxVelocity = m_defaultMaxVelocity * Math.Abs(m_direction.X);

                if (m_flapSound)
                {
                    m_soundTimer += Global.Game.DeltaTime;
                    if (m_soundTimer >= m_soundTime)
                    {
                        m_soundTimer = 0;
                        // Plays the wing sound at the fly's position with a random value in ±0.2.
                        Global.Game.Play2DSound(m_sfxWing, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
                    }
                }

            }

            if (m_phasingFlyFX != null)
            {
                m_phasingFlyFX.Update();
            }
        }

        public override void DrawAdditive(GameTime gameTime)
        {
            base.DrawAdditive(gameTime);
            if (m_phasingFlyFX != null)
            {
                m_phasingFlyFX.Draw();
            }
        }




        protected override void Idle()
        {
            // Flapping only continues during dash charge; idling silences it.
            m_flapSound = false;
            if (m_aiState != AIState.AIDEAD)
            {
                SlowDown();
            }
        }
        protected override void ToRun()
        {
            if (m_currentState != CharState.STUN)
            {
                m_currentState = CharState.RUN;
            }
        }
        protected override void Run()
        {
            // Accelerates along the current direction, then applies the same Y clamp as Update.
            m_velocity += m_speed * m_direction;
            m_velocity.Y = MathHelper.Clamp(m_velocity.Y, -(m_maxYVelocity) * Global.Game.DeltaTime, m_maxYVelocity * Global.Game.DeltaTime);
        }
        protected override void ToAttack(int _attack)
        {
            base.ToAttack(_attack);

            // Attacks with nonzero Movement are lunges. The offset is added to the position with X
            // scaled by the facing, then clipped by a ray from the collider center.
            if (m_attacks[m_currentAttack].Movement != Vector2.Zero)
            {
                Vector2 movement = m_attacks[m_currentAttack].Movement;
                m_moveTarget = movement;
                m_moveTarget.X *= (int)m_movementFacing;
                m_moveTarget = m_position + m_moveTarget;
                RayCastResult rayCastResult = CollisionDetection.RayCast(m_polygon.Center, m_moveTarget, Global.Game.ColliderList, m_movementBlockers, (int)ID);
                m_moveTarget = rayCastResult.IntersectPoint;
                if (rayCastResult.Intersect)
                {
                    // If something blocks the ray, stop halfway to the hit point: a hit 4 units
                    // away gives a target 2 units away.
                    m_moveTarget = m_position + (m_moveTarget - m_position) * 0.5f;
                }

                // Faces the lunge end for forward movement. For backward movement the point is
                // mirrored around the fly so it keeps facing the other way.
                UpdateFacing(movement.X >= 0 ? m_moveTarget : 2f * m_position - m_moveTarget);
            }


        }
        protected override void Attack()
        {
            // The attack runs on m_attackTimer through charge, then hit, then cooldown. The
            // branches test the latest phase first, and the flags make each phase fire once.
            Attack attack = m_attacks[m_currentAttack];
            if (attack.Movement == Vector2.Zero)
            {
                SlowDown();
            }
            else
            {
                m_velocity += m_speed * m_direction;
                m_velocity.Y = MathHelper.Clamp(m_velocity.Y, -(m_maxYVelocity) * Global.Game.DeltaTime, m_maxYVelocity * Global.Game.DeltaTime);
            }

            if (m_attackTimer > (attack.CDTime + attack.HitTime + attack.ChargeTime))
            {
                ToIdle();
                NextAction();
            }
            else if (m_attackTimer >= attack.HitTime + attack.ChargeTime && !m_attackHit)
            {
                Polygon poly = new Polygon();
                poly.Points.AddRange(attack.PolygonPoints);
                poly.BuildEdgesOrdered();
                poly.Offset(new Vector2(attack.PolygonOffset.X * (int)m_movementFacing, attack.PolygonOffset.Y) + m_position);
                PolygonCollisionResult result;
                Polygon playerPoly = Global.Game.ColliderList[0];
                result = CollisionDetection.PolygonCollision(ref poly, ref playerPoly, ref m_velocity);
                if (result.WillIntersect)
                {
                    Vector3 modVector = m_attacks[m_currentAttack].FXPosition;
                    modVector.X = (m_movementFacing == Facing.RIGHT) ? modVector.X : -modVector.X;
                    // A false return from DamageBlock counts as a landed hit and triggers FX and
                    // AttackHit.
                    Boolean hit = !Global.Game.Player.DamageBlock(attack.Damage, m_polygon.Center, m_position3d + modVector, true, false);
                    if (hit)
                    {
                        LaunchQuickFX();
                        AttackHit();
                    }
                }
                    
                // Set whether or not the hit landed, so each attack tests for a hit once.
                m_attackHit = true;
                // Rescales the animation so its cooldown part lasts CDTime: DefCDTime 0.5 and
                // CDTime 1 give speed 0.5.
                m_animationController.Speed = attack.DefCDTime / attack.CDTime;
            }
            else if (m_attackTimer >= attack.ChargeTime && !m_attackCharged)
            {
                m_attackCharged = true;
                // The same rescaling for the hit part, so the swing matches HitTime.
                m_animationController.Speed = attack.DefHitTime / attack.HitTime;

                AttackSwoosh();
            }

            // When the clip ends before the timer, the fly loops Idle and turns toward the player.
            if (m_animationController.HasFinished)
            {
                PlayAnimation("Idle", 0f, 1f, true, true);
                UpdateFacing(Global.Game.Player.Position);
            }

            m_attackTimer += Global.Game.DeltaTime;
        }

        /// <summary>
        /// With _buildup true the dash starts from the beginning of its charge and the leg count is
        /// cleared.
        /// </summary>
        protected void ToDash(int _dash, bool _buildup)
        {
            if (m_currentState != CharState.STUN)
            {
                m_currentState = CharState.DASH;
                if (_buildup)
                {
                    m_attackTimer = 0;
                    m_dashAmount = 0;
                }
                else
                {
                    m_attackTimer = m_currentDash.DefChargeTime;
                }
                m_currentAttack = _dash;
                m_attackCharged = false;
                m_attackHit = false;
                m_polygon.Enabled = true;
                m_dashChargeEndAnimStarted = false;
                PlayAnimation("DashCharge", 0f, 1f, true, true);
                UpdateFacing(Global.Game.Player.Position);

                

                m_currentDash = m_dashes[m_currentAttack];
                m_dashChargeEndAnimStarted = false;
                // Time at which Dash switches to the DashChargeEnd animation and fixes the dash
                // target.
                m_dashChargeEndAnimStart = m_currentDash.DefChargeTime - DASH_CHARGE_END_DURATION;
                DashStart();
            }

            

        }
        protected override void ToDash(int _dash)
        {
            ToDash(_dash, true);
        }
        /// <summary>
        /// Phases, latest first: after the cooldown, return to idle; after the hit window, drift
        /// toward m_moveTarget; after the charge, launch or advance the current leg; late in the
        /// charge, start the charge-end animation and pick a target. Default timings are used
        /// throughout.
        /// </summary>
        protected override void Dash()
        {
            SlowDown();
            if (m_attackTimer > (m_currentDash.DefCDTime + m_currentDash.DefHitTime + m_currentDash.DefChargeTime))
            {
                ToIdle();
                NextAction();

                m_attackTimer += Global.Game.DeltaTime;
                m_collideWithPlayer = false;
            }
            else if (m_attackTimer >= m_currentDash.DefChargeTime + m_currentDash.DefHitTime)
            {
                if (!m_polygon.Enabled)
                {
                    m_polygon.Enabled = true;
                }

                // After the last leg, drift along +Y toward the point chosen in DashHit until its
                // Y is reached; SlowDown damps the rest.
                if (m_position.Y < m_moveTarget.Y)
                {
                    m_velocity.Y = 2 * Global.Game.DeltaTime;
                }
                
            }
            else if (m_attackTimer >= m_currentDash.DefChargeTime)
            {
                // Once launched, DashHit moves the fly each frame. If not launched yet,
                // DashChargeEnd tries to launch; this also runs for each return leg, because
                // DashHit resets m_attackCharged.
                if (m_attackCharged && !m_attackHit)
                {
                    DashHit(m_currentDash);
                }
                else if (!m_attackCharged)
                {
                    DashChargeEnd(m_currentDash);
                }
            }
            else if (m_attackTimer >= m_dashChargeEndAnimStart && !m_dashChargeEndAnimStarted)
            {
                PlayAnimation("DashChargeEnd", 0.1f, 1f, true, true);
                m_dashChargeEndAnimStarted = true;
                if (m_dashAmount == 0)
                {
                    // The first leg aims DashMaxDistance along the vector to the player. For
                    // example, (3,-4) with a maximum of 10 gives an offset of (6,-8). Later legs
                    // aim back at the previous start.
                    m_dashTarget = Vector2.Normalize(m_vecToPlayer) * m_currentDash.DashMaxDistance;
                    m_dashTarget += m_position;
                }
                else
                {
                    m_dashTarget = m_dashStart;
                }

                // Dashes dealing more than 2 damage flash with the unblockable ambient color.
                if (m_dashes[m_currentAttack].Damage > 2)
                {
                    Flash(m_unblockableAmbient);
                }
            }

            m_attackTimer += Global.Game.DeltaTime;
        }

        protected override void DashChargeEnd(Dash _dash)
        {
            // Return legs always launch. The first leg launches only if both the chosen target and
            // the player's center lie in the forward dash cone.
            if (m_dashAmount != 0 || (DashPossible(m_dashTarget) && DashPossible(Global.Game.Player.Polygon.Center)))
            {
                m_attackCharged = true;
                m_dashHit = false;
                m_collideWithPlayer = true;
                PlayAnimation("DashHit", 0.1f, 1f, true, true);

                // The fly's own collider is disabled while it dashes.
                m_polygon.Enabled = false;

                
                

                // A far sentinel, so the first cast result replaces it.
                Vector2 closestPoint = new Vector2(99999, 99999);
                m_dashLerpValue = 0;
                m_dashStart = m_position;
                if (m_dashAmount == 0)
                {
                    // The outward leg aims 2 units lower in Y, and return legs 2 units higher.
                    m_dashTarget.Y += 2;
                }
                else
                {
                    m_dashTarget.Y -= 2;
                }
                m_dashTarget *= m_dashTargetEnabledAxes;
                // Casts five parallel rays at Y offsets 0.2, 0.62, 1.04, 1.46 and 1.88, and keeps
                // the nearest hit measured from each ray's own start. This way a gap that only
                // part of the body would fit through still stops the dash.
                for (int i = 0; i < 5; i++)
                {
                    Vector2 startPos = new Vector2(m_position.X, m_position.Y + 0.42f * i + 0.2f);
                    DashCastResult result = DashCast(startPos, new Vector2(m_dashTarget.X, m_dashTarget.Y + (0.42f * i) + 0.2f), true);
                    if (Vector2.DistanceSquared(startPos, result.intersectionPoint) < Vector2.DistanceSquared(startPos, closestPoint)) //shortest distance
                    {
                        closestPoint = result.intersectionPoint;
                    }
                }
                m_dashTarget = closestPoint;


                Vector2 vecToDashEnd = m_dashTarget - m_position;
                // Dashes longer than √3 ≈ 1.73 units are pulled back 1 unit from the obstacle: a
                // target 5 units away becomes 4, and m_dashLength is 4. Shorter ones are cancelled
                // back to pursuing.
                if (vecToDashEnd.LengthSquared() > 3)
                {
                    m_dashTarget = m_dashTarget - (Vector2.Normalize(vecToDashEnd) * 1);

                    vecToDashEnd = m_dashTarget - m_position;
                    m_dashLength = vecToDashEnd.Length();

                    DashSwoosh();
                }
                else { m_dashChargeEndAnimStarted = false; ToPursuing(); }
            }
            else
            {
                m_dashChargeEndAnimStarted = false;
                ToPursuing();
            }


        }
        protected override void DashHit(Dash _dash)
        {
            m_velocity = Vector2.Zero;
            Vector2 oldPos = m_position;

            // Lerp step per frame is dt·(DashSpeed + 2·length)/length. With DashSpeed 10, length 4
            // and dt 0.016 that is 0.072, so the leg takes about 14 frames. Longer legs move
            // faster in world units.
            m_dashLerpValue += Global.Game.DeltaTime * (_dash.DashSpeed + 2 * m_dashLength) * ((1f / m_dashLength));
            if (m_dashLerpValue >= 1)
            {
                m_dashAmount++;
                // If more legs remain, the ends swap so the next leg returns to where this one
                // began. The timer resets to the charge end, so Dash calls DashChargeEnd on the
                // next frame.
                if (m_dashAmount < _dash.DashCount)
                {
                    m_dashLerpValue = 0;
                    m_dashTarget = m_dashStart;
                    m_dashStart = m_position;
                    m_attackTimer = m_currentDash.DefChargeTime;
                    m_attackCharged = false;
                    UpdateFacing(m_dashTarget);
                }
                else
                {
                    m_dashLerpValue = 1;
                    m_velocity.X = 0;
                    m_velocity.Y = 0;

                    // The last leg jumps the timer into the post-hit phase and picks a drift point
                    // 3 units along +Y, clipped by a raycast.
                    m_attackTimer = (_dash.DefHitTime + _dash.DefChargeTime);
                    m_attackHit = true;
                    m_dashChargeEndAnimStarted = false;
                    PlayAnimation("Idle", 0.3f, 1f, true, true);

                    m_moveTarget = m_position + new Vector2(0, 3);
                    m_moveTarget = CollisionDetection.RayCast(m_polygon.Center, m_moveTarget, Global.Game.ColliderList, m_movementBlockers, (int)ID).IntersectPoint;
                }
            }

            m_position = Vector2.Lerp(m_dashStart, m_dashTarget, m_dashLerpValue);
            Vector2 diff = m_position - oldPos;
            // The collider is shifted by the same delta so it stays aligned with the lerped
            // position.
            m_polygon.Offset(diff);

            // A quad swept from the old position to 2.5 units ahead of the new one, along the
            // facing, and 2 units tall. It is tested against the player collider with zero
            // velocity, so fast legs cannot skip past the player.
            Polygon poly = new Polygon();
            float offset = 2.5f * (int)m_movementFacing;
            poly.Points.Add(m_position + new Vector2(offset, -1));
            poly.Points.Add(m_position + new Vector2(offset, 1));
            poly.Points.Add(oldPos + new Vector2(0, 1));
            poly.Points.Add(oldPos + new Vector2(0, -1));
            poly.BuildEdgesOrdered();
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.WillIntersect = false;
            Polygon playerPoly = Global.Game.ColliderList[0];
            Vector2 velocity = Vector2.Zero;
            result = CollisionDetection.PolygonCollision(ref poly, ref playerPoly, ref velocity);

            if (result.WillIntersect && _dash.Damage > 0 && !m_dashHit)
            {
                Global.Game.Player.DamageBlock(_dash.Damage, m_dashStart, m_position3d, true, false);
                DashHit();
                m_dashHit = true;
            }
        }





        protected override void ToMoveBy(int _attack)
        {
            ToMoveBy(m_moveBy[_attack].MoveVector);
        }
        /// <summary>
        /// The offset's X is mirrored by facing and the target is clipped by a raycast. Idle is
        /// played only if it is not already playing, so it does not restart.
        /// </summary>
        protected void ToMoveBy(Vector2 _vec)
        {
            if (m_currentState != CharState.STUN)
            {
                _vec.X *= (int)(m_movementFacing);
                m_currentState = CharState.MOVEBY;
                m_moveTarget = m_position + _vec;
                m_moveTarget = CollisionDetection.RayCast(m_polygon.Center, m_moveTarget, Global.Game.ColliderList, m_movementBlockers, (int)ID).IntersectPoint;
                UpdateFacing(m_moveTarget);

                if (m_animationController.AnimationClip.Name != "Idle")
                {
                    PlayAnimation("Idle", 0.1f, 1f, true, true);
                }
            }
            
            
        }
        protected override void MoveBy()
        {
            Run();
            // Arrives within 1 unit (squared distance below 1), then idles and moves to the next
            // action.
            if (Vector2.DistanceSquared(m_position, m_moveTarget) < 1)
            {
                ToIdle();
                NextAction();
            }
        }













        protected override void ToDead()
        {
            m_currentState = CharState.DEAD;
            PlayAnimation("Death", 0.01f, 1f, true, true);
            m_gravityForce = 0f;
            m_velocity = Vector2.Zero;
            // Reports the kill for health pickup, mob death, kill quests and bounty before playing
            // the death sound.
            Global.Game.Player.CheckHealthPickup(Bounty, m_polygon.Center3d);


            Global.Game.ModDied(MobID);
            Global.QuestManager.UpdateTrackedQuest(MobID, Quests.Quest.QuestType.KILL);
            Global.QuestManager.UpdateBounty(Bounty);
            Global.Game.Play2DSound(m_sfxDeath, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
        }

        protected override void ToPatrolling()
        {
            base.ToPatrolling();
            m_moveTarget = m_waypoints[m_currentWaypoint];
        }

        protected override void ToPursuing()
        {
            base.ToPursuing();
            // Pursuit starts from idle; Pursuing then picks a movement or action each frame.
            ToIdle();
        }
        protected override void Pursuing()
        {
            base.Pursuing();
            Boolean playerCanBeDashed = DashPossible(Global.Game.Player.Polygon.Center);
            // Hovers at an offset from the player when the player is too far, not at least 3 units
            // in -Y from the fly, or outside the dash cone, unless the fly is mid MoveBy.
            if ((m_vecToPlayer.Length() > m_longDistance || m_vecToPlayer.Y > -3 || !playerCanBeDashed) && m_currentState != CharState.MOVEBY)
            {
                UpdateFacing(Global.Game.Player.Position);
                if (m_vecToPlayer.X >= 0)
                {
                    m_moveTarget = Global.Game.Player.Position + new Vector2(-m_moveOffset.X, m_moveOffset.Y);
                }
                else
                {
                    m_moveTarget = Global.Game.Player.Position + m_moveOffset;
                }

                if (m_currentState != CharState.RUN)
                {
                    ToRun();
                }
            }
            else
            {
                Vector2 playerPos = Global.Game.Player.Position;
                // Absolute horizontal gap to the player, compared with m_shortDistance.
                Boolean closePlayer = ((playerPos.X > m_position.X) ? playerPos.X - m_position.X : m_position.X - playerPos.X) < m_shortDistance;
                if (closePlayer)
                {
                    // When close horizontally but not far enough in -Y, the fly moves to 3 units
                    // +Y of the player before attacking.
                    if (m_vecToPlayer.Y > -2)
                    {
                        m_moveTarget = new Vector2(m_position.X, Global.Game.Player.Position.Y + 3);
                        if (m_currentState != CharState.RUN)
                        {
                            ToRun();
                        }
                    }
                    else
                    {
                        // Next(3) yields 0, 1 or 2, so action 1 is chosen two times in three and
                        // action 2 one time in three.
                        int rand = Global.Game.Random.Next(3);
                        if (rand <= 1)
                        {
                            ToAction(1);
                        }
                        else
                        {
                            ToAction(2);
                        }
                    }
                }
                else
                {
                    if (m_vecToPlayer.Length() < m_longDistance)
                    {
                        if (m_vecToPlayer.Y > -3)
                        {
                            m_moveTarget = new Vector2(m_position.X, Global.Game.Player.Position.Y + 4);
                            if (m_currentState != CharState.RUN)
                            {
                                ToRun();
                            }
                        }
                        else
                        {
                            if (playerCanBeDashed)
                            {
                                // A dash is started only when the player is in range, far enough
                                // in -Y and inside the dash cone.
                                ToAction(0);
                            }
                        }
                        
                    }
                    else
                    {
                        if (m_currentState != CharState.IDLE && m_currentState != CharState.MOVEBY)
                        {
                            ToIdle();
                        }
                    }
                }
            }
            
        }

        protected override void ToAiDead()
        {
            // A killed fly falls under gravity with its Y cap set to 10. It ignores Enemy and
            // Player colliders, and AiDead waits for ground contact before calling ToDead once.
            m_aiState = AIState.AIDEAD;
            m_velocity = Vector2.Zero;
            m_gravityForce = 1f;
            m_maxYVelocity = 10;
            ToIdle();
            m_polygon.Enabled = false;
            m_animationController.Speed = 1;
            PlayAnimation("DeathFall", 0.6f, 1f, true, true);
            m_disabledColliders.Add("Enemy");
            m_disabledColliders.Add("Player");
        }
        protected override void AiDead()
        {
            if (m_touchingGround && m_currentState != CharState.DEAD)
            {
                ToDead();
            }
        }

        public override void PlayerInSight()
        {
            base.PlayerInSight();
            // Pursuit begins on sight unless the fly is dead, waiting, AI-dead, stunned or busy
            // with an action.
            if (m_currentState != CharState.DEAD && m_aiState != AIState.WAITING && m_aiState != AIState.AIDEAD && m_aiState != AIState.AISTUNNED && m_aiState != AIState.ACTION)
            {
                ToPursuing();
            }
        }
        public override void PlayerOutOfSight()
        {
            base.PlayerOutOfSight();
            // Unlike PlayerInSight, this also runs from WAITING.
            if (m_currentState != CharState.DEAD && m_aiState != AIState.AIDEAD && m_aiState != AIState.AISTUNNED && m_aiState != AIState.ACTION)
            {
                ToIdling();
            }
        }

        public virtual void UpdateYFacing(Vector2 _position)
        {
            if (m_position.Y > _position.Y) m_yFacing = YFacing.DOWN;
            else m_yFacing = YFacing.UP;
        }

        protected override void SlowDown()
        {
            base.SlowDown();
            if (m_velocity.Y > 0.1f || m_velocity.Y < -0.1f)
            {
                // Vertical speed eases toward zero at DeltaTime·m_slowSpeed per frame and snaps to
                // zero once within ±0.1.
                m_velocity.Y = MathHelper.Lerp(m_velocity.Y, 0, Global.Game.DeltaTime * m_slowSpeed);
            }
            else
            {
                m_velocity.Y = 0;
            }
        }


        /// <summary>
        /// Checks only colliders tagged Level or Enemy and keeps the intersection nearest _point1.
        /// The result starts at _point2, so with no closer hit the end point is returned unchanged.
        /// </summary>
        protected override DashCastResult DashCast(Vector2 _point1, Vector2 _point2, bool _includePlayer)
        {
            DashCastResult dashCastResult = new DashCastResult();
            dashCastResult.intersectedEnemies = new List<DashEnemy>();


            Vector2 intersectionPoint = _point2;
            Vector2 newIntersectionPoint = intersectionPoint;

            for (int i = 0; i < Global.Game.ColliderList.Count; i++)
            {
                if (Global.Game.ColliderList[i].Tag == "Level" || Global.Game.ColliderList[i].Tag == "Enemy")
                {
                    newIntersectionPoint = CollisionDetection.Intersect(_point1, _point2, Global.Game.ColliderList[i]);
                    if (Vector2.DistanceSquared(_point1, newIntersectionPoint) < Vector2.DistanceSquared(_point1, intersectionPoint))
                    {
                        intersectionPoint = newIntersectionPoint;
                    }
                }
            }
            // intersect is true when something blocks the line before its end point.
            dashCastResult.intersect = (intersectionPoint != _point2);
            dashCastResult.intersectionPoint = intersectionPoint;

            return dashCastResult;
        }

        /// <summary>
        /// Compares the atan2 angle of the facing direction with that of the target vector. For
        /// example, facing (-1,0) gives π; a target at angle -π+0.1 gives a difference of 2π-0.1,
        /// which the second test turns into 0.1, inside the cone.
        /// </summary>
        protected Boolean DashPossible(Vector2 _pos)
        {
            Vector2 vecToTarget = _pos - m_position;
            Vector2 dir = new Vector2((int)m_movementFacing, 0);
            float angle = (float)(Math.Atan2(dir.Y, dir.X) - Math.Atan2(vecToTarget.Y, vecToTarget.X));
            Boolean inCone = (angle >= 0 ? angle < DASH_ANGLE : angle > -DASH_ANGLE);
            if (!inCone)
            {
                inCone = (Math.PI * 2 - angle) < DASH_ANGLE;
            }

            return inCone;
        }




        /// <summary>
        /// A phasing fly uses each entry of m_phases once. It shows the FX one unit back in Z at
        /// the old spot, moves to the next point, collapses every waypoint onto it, and restores
        /// full health. A Die call after the last phase is a real death.
        /// </summary>
        public override void Die()
        {
            if (!m_phasing)
            {
                base.Die();
                return;
            }

            else
            {
                if (m_phase < m_phases.Length)
                {
                    m_phasingFlyFX.Start();
                    m_phasingFlyFX.Position = m_position3d - new Vector3(0, 0, 1);
                    m_position = m_phases[m_phase];
                    for (int i = 0; i < m_waypoints.Length; i++)
                    {
                        m_waypoints[i] = m_position;
                    }
                    CenterCollider();
                    UpdatePosition();
                    m_health = m_healthMax;
                    ToIdle();
                    ToIdling();
                    m_phase++;
                }
                else
                {
                    base.Die();
                }
            }
        }







        public override void Damage(int _damage)
        {
            // Taking a hit silences flapping. This MobID keeps the flap reset but skips base
            // damage handling.
            m_flapSound = false;
            if (MobID != 302004)
            {
                base.Damage(_damage);
            }
        }

        protected override void AttackSwoosh()
        {
            base.AttackSwoosh();
            Global.Game.Play2DSound(m_sfxStab, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
        }

        protected override void DashStart()
        {
            base.DashStart();
            // Flapping runs from the start of the dash charge until DashSwoosh, Idle or Damage
            // clears it.
            m_flapSound = true;
        }

        protected override void DashSwoosh()
        {
            base.DashSwoosh();
            m_flapSound = false;
            Global.Game.Play2DSound(m_sfxDash, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
        }
        













    }
}
