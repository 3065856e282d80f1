/*
 * Drives a levelled fire attack in two modes: a sword trail, and a launched column of flame. The
 * column moves along X, damages enemies it sweeps through, and stops at a collider tagged Level or
 * at its range. The constructor builds three particle effects and sixteen emitters, all disabled.
 * Launch lights a column of them, StartTrail switches to the trail emitter, and Stop or StopTrail
 * turn them off. Update moves the column, keeps its emitters on it, runs the hit test, and pulses
 * the colour of a billboard that DrawAdditive draws on the sword after the particles.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Evnelio.Particles;
using Evnelio.Physics;

namespace Evnelio
{
    class FireSpell : Power
    {
        /// <summary>
        /// These tables are indexed by m_level from 0 to 5, and any other level throws when read.
        /// Level 0 gives zero damage, zero range and no hold time.
        /// </summary>
        protected int[] FIRE_DAMAGE = { 0, 5, 7, 9, 11, 13 };
        protected int[] FIRE_RANGE = { 0, 8, 12, 16, 20, 24 };
        protected float[] FIRE_TIME = { 0, 0.2f, 0.8f, 1.6f, 2.2f, 3f };
        protected const float FIRE_DOWNTIME = 1.5f;
        protected const float FIRE_SPEED = 1f;
                
        protected FireFX m_fireFX;
        protected FireTopFX m_fireTopFX;
        protected FireTrailFX m_fireTrailFX;

        protected ParticleEmitter m_trailEmitter;
        /// <summary>
        /// Slot 0 uses the trail effect, slots 1 to 14 the main fire effect, and the last slot the
        /// top effect.
        /// </summary>
        protected ParticleEmitter[] m_particleEmitters = new ParticleEmitter[16];

        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Vector2 m_startPos;
        protected Vector2 m_moveVector = new Vector2(1f, 0f);

        protected Matrix m_rotationMatrix;

        protected int m_direction = 1;
        protected float m_speed = 25f;

        protected float m_distFromStart = 0f;
        protected float m_maxDistFromStart = 0f;

        protected int m_height = 0;

        protected Vector2 m_textureCoords = Vector2.Zero;
        protected Vector2 m_textureSpeed = new Vector2(0f, 1f);
        protected Vector2 m_textureMax = new Vector2(0f, 1f);

        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        protected Vector4 m_color;

        protected float m_fireTimer = 0f;
        protected float m_fireLerp = 0f;
        protected float m_fireTargetColor = 0f;
        protected float m_fireStartColor = 0f;

        protected bool m_trailEnabled = false;
        protected bool m_hitting = false;
        protected bool m_up = true;

        protected List<int> m_hitEnemies = new List<int>();

        protected int m_damage = 10;

        protected SoundEffect m_sfxFireCast;
        protected SoundEffect m_sfxFireLoop;
        protected SoundEffectInstance m_sfxInstance;

        public FireSpell(int _level, float _refine)
            :base()
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            // Math.Round sends halves to even. Level 3 with refine 1.5 gives 13.5, which rounds to
            // 14; level 2 with refine 1.5 gives 10.5, which rounds to 10.
            m_damage = (int)Math.Round(FIRE_DAMAGE[m_level] * m_refineMultiplier);

            m_maxDistFromStart = FIRE_RANGE[m_level];

            m_fireFX = new FireFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_fireFX.DrawOrder = 700;
            m_fireTopFX = new FireTopFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_fireTopFX.DrawOrder = 740;
            m_fireTrailFX = new FireTrailFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_fireTrailFX.DrawOrder = 750;


            m_fireFX.Initialize();
            m_fireTopFX.Initialize();
            m_fireTrailFX.Initialize();

            m_trailEmitter = new ParticleEmitter(m_fireTrailFX, 40f, m_position3d);
            m_trailEmitter.Enabled = false;

            m_particleEmitters[0] = new ParticleEmitter(m_fireTrailFX, 60f, m_position3d);
            m_particleEmitters[0].Enabled = false;

            for (int i = 1; i < m_particleEmitters.Length-1; ++i)
            {
                m_particleEmitters[i] = new ParticleEmitter(m_fireFX, 20f, m_position3d);
                m_particleEmitters[i].Enabled = false;
            }

            m_particleEmitters[m_particleEmitters.Length - 1] = new ParticleEmitter(m_fireTopFX, 20f, m_position3d);
            m_particleEmitters[m_particleEmitters.Length - 1].Enabled = false;

            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordFire");
            m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_SwordFire");
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling");

            m_fireStartColor = 0;
            m_fireTargetColor = 1;
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();

            m_sfxFireCast = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_fire_cast");
            m_sfxFireLoop = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_fire_loop");

            m_sfxInstance = m_sfxFireLoop.CreateInstance();
            m_sfxInstance.IsLooped = true;
        }

        protected override void LateInit()
        {
            base.LateInit();
        }

        public override void  Destroy()
        {
 	         // The particle effects are disposed and set to null, so Update and DrawAdditive must
 	         // not run after this.
 	         base.Destroy();

             m_fireFX.Dispose();
             m_fireTopFX.Dispose();
             m_fireTrailFX.Dispose();

             m_fireFX = null;
             m_fireTopFX = null;
             m_fireTrailFX = null;

            m_sfxInstance.Dispose();
        }

        public override void  Update(GameTime gameTime)
        {
            // The position is saved before moving so that UpdateHit can sweep the area between
            // last frame and this one.
            m_lastPosition = m_position;

            m_fireFX.Update(gameTime);
            m_fireTopFX.Update(gameTime);
            m_fireTrailFX.Update(gameTime);

            if (!m_trailEnabled)
            {
                // The column moves along X only: m_moveVector is (1, 0), m_direction carries the
                // sign, and the speed is 25 units per second. It holds still while m_trailEnabled
                // is set.
                m_position += m_moveVector * m_direction * m_speed * Global.Game.DeltaTime;

                if (m_particleEmitters.Length > 0)
                {
                    for (int i = 0; i < m_particleEmitters.Length - 1; ++i)
                    {
                        if (m_particleEmitters[i].Enabled)
                        {
                            // Emitter i follows row i - 1, so slots 0 and 1 both sit on row 0. The
                            // last slot tracks the top row, m_height - 1, whether it is enabled or
                            // not.
                            int j = i > 0 ? i - 1 : 0;
                            m_particleEmitters[i].Update(gameTime, NewPosition(j));
                        }
                    }
                    m_particleEmitters[m_particleEmitters.Length - 1].Update(gameTime, NewPosition(m_height - 1));
                }
            }

            if (m_trailEmitter != null)
            {
                // The trail emitter follows the point 0.8 along the sword in both modes; whether
                // it emits depends on its Enabled flag.
                Vector3 swordPos = Global.Game.Player.Sword.GetPositionAt(0.8f);
                m_trailEmitter.Update(gameTime, swordPos);
            }

            m_position3d.X = m_position.X;
            m_position3d.Y = m_position.Y;

            UpdateHit();

            base.Update(gameTime);

            // Range is straight-line distance from the launch point. At level 0 the range is 0, so
            // Stop runs every frame. After Stop, m_trailEnabled is false, so the position keeps
            // advancing and this check keeps calling Stop.
            m_distFromStart = Vector2.Distance(m_startPos, m_position);
            if (m_distFromStart >= m_maxDistFromStart)
            {
                Stop();
            }

            // Scrolls the billboard texture at one unit per second and wraps it to zero once Y
            // reaches 1.
            m_textureCoords += m_textureSpeed * Global.Game.DeltaTime;

            if (m_textureCoords.Y >= m_textureMax.Y)
            {
                m_textureCoords = Vector2.Zero;
            }

            // The colour pulse cycles through four phases: fade up over 1 second, hold full for
            // FIRE_TIME[level], fade down over 1 second, and stay dark for FIRE_DOWNTIME. At level
            // 3 that is 1 + 1.6 + 1 + 1.5 = 5.1 seconds per cycle.
            if (m_level > 0)
            {
                m_fireLerp += Global.Game.DeltaTime * FIRE_SPEED;
                // The clamp lands m_fireLerp exactly on 1, which the equality test below relies
                // on. The timer counts only after a fade has finished.
                m_fireLerp = MathHelper.Clamp(m_fireLerp, 0, 1);

                m_color.X = MathHelper.Lerp(m_fireStartColor, m_fireTargetColor, m_fireLerp);
                m_color.Y = m_color.X;
                m_color.Z = m_color.X;
                m_color.W = m_color.X;

                if (m_fireLerp == 1)
                {
                    m_fireTimer += Global.Game.DeltaTime;

                    if (m_up)
                    {
                        if (m_fireTimer >= FIRE_TIME[m_level])
                        {
                            m_fireTimer = 0;

                            m_up = false;
                            m_fireLerp = 0f;
                            m_fireStartColor = 1f;
                            m_fireTargetColor = 0f;
                        }
                    }
                    else
                    {
                        if (m_fireTimer >= FIRE_DOWNTIME)
                        {
                            m_fireTimer = 0;

                            m_up = true;
                            m_fireLerp = 0f;
                            m_fireStartColor = 0f;
                            m_fireTargetColor = 1f;
                        }
                    }
                }
            }
        }

        protected void UpdateHit()
        {
            if (m_hitting)
            {
                // The quad covers rows 1 to m_height at both the last and the current X, which is
                // the ground the column passed this frame.
                Polygon hitPoly = new Polygon();
                hitPoly.Points.Add(new Vector2(m_position.X, m_position.Y + 1));
                hitPoly.Points.Add(new Vector2(m_position.X, m_position.Y + m_height));
                hitPoly.Points.Add(new Vector2(m_lastPosition.X, m_lastPosition.Y + 1));
                hitPoly.Points.Add(new Vector2(m_lastPosition.X, m_lastPosition.Y + m_height));

                hitPoly.BuildEdgesOrdered();

                Vector2 velocity = Vector2.Zero;

                PolygonCollisionResult pRes;

                Polygon poly;

                for (int p = 0; p < Global.Game.ColliderList.Count; ++p)
                {
                    poly = Global.Game.ColliderList[p];

                    if (poly != null && poly.Enabled && poly.Edges.Count > 0)
                    {
                        pRes = CollisionDetection.PolygonCollision(ref hitPoly, ref poly, ref velocity);

                        if (pRes.WillIntersect)
                        {
                            if (poly.Tag == "Enemy")
                            {
                                // The enemy index is taken as the collider index minus one. Each
                                // enemy is damaged at most once until StartTrail clears the list;
                                // Launch does not clear it.
                                if (!m_hitEnemies.Contains(p - 1))
                                {
                                    Global.Game.GetEnemy(p - 1).Damage(m_damage);
                                    m_hitEnemies.Add(p - 1);
                                }
                            }
                            else if (poly.Tag == "Level")
                            {
                                // Stop only clears flags, so the remaining colliders in this pass
                                // are still tested.
                                Stop();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Camera is set before Draw, so the particle systems render with this frame's view and
        /// projection.
        /// </summary>
        public virtual void DrawAdditive(GameTime gameTime)
        {
            m_fireFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_fireTopFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_fireTrailFX.SetCamera(Global.Game.View, Global.Game.Projection);

            m_fireFX.Draw(gameTime);
            m_fireTopFX.Draw(gameTime);
            m_fireTrailFX.Draw(gameTime);

            DrawBillboard(gameTime);
        }

        protected void DrawBillboard(GameTime gameTime)
        {
            ModelMesh mesh = m_model.Meshes[0];
            m_rotationMatrix = Matrix.CreateFromQuaternion(Global.Game.Player.Sword.ProcessedRotation);

            m_effect.Parameters["view"].SetValue(Global.Game.View);
            m_effect.Parameters["projection"].SetValue(Global.Game.Projection);
            // The transforms apply left to right: the game world, then the 1.2 scale on X and Z,
            // then the bone transform and the sword's rotation, then a move to the point 0.1 along
            // the sword.
            m_effect.Parameters["world"].SetValue(Global.Game.World *
                                                    Matrix.CreateScale(new Vector3(1.2f, 1.0f, 1.2f)) *
                                                    mesh.ParentBone.Transform *
                                                    m_rotationMatrix *
                                                    Matrix.CreateTranslation(Global.Game.Player.Sword.GetPositionAt(0.1f)));
            m_effect.Parameters["modelTexture"].SetValue(m_texture);
            m_effect.Parameters["textureScrolling"].SetValue(m_textureCoords);
            // m_color carries the pulse from Update. At level 0 it stays at zero.
            m_effect.Parameters["color"].SetValue(m_color);
            mesh.MeshParts[0].Effect = m_effect;
            mesh.Draw();
        }

        public bool TrailEnabled
        {
            // This reports the trail emitter, not m_trailEnabled. At level 0, StartTrail sets the
            // flag but this stays false.
            get { return m_trailEmitter.Enabled; }
        }

        public void StartTrail()
        {
            // Setting this freezes the column and its emitters in Update.
            m_trailEnabled = true;

            if (m_level > 0)
            {
                m_trailEmitter.Enabled = true;
            }

            m_hitEnemies.Clear();
        }

        public void Launch(Vector2 _position, int _units, int _direction, bool _fromJump)
        {
            if (m_level > 0)
            {
                m_position = _position;

                if (_fromJump)
                {
                    m_position += new Vector2(0, 0);
                }

                m_direction = _direction;
                // The height is the number of rows. Slots below it are lit at rows 0 upward and
                // the rest are switched off; the last slot is then forced on at the top row. A
                // height of 16 or more lights every slot.
                m_height = _units;
                m_startPos = m_position;

                m_trailEnabled = false;
                m_trailEmitter.Enabled = false;

                for (int i = 0; i < m_particleEmitters.Length; ++i)
                {
                    if (i < m_height)
                    {
                        m_particleEmitters[i].Enabled = true;
                        m_particleEmitters[i].Position = NewPosition(i);
                        m_particleEmitters[i].ResetPreviousPos();
                    }
                    else
                    {
                        m_particleEmitters[i].Enabled = false;
                    }
                }

                m_particleEmitters[m_particleEmitters.Length - 1].Enabled = true;
                m_particleEmitters[m_particleEmitters.Length - 1].Position = NewPosition(m_height - 1);
                m_particleEmitters[m_particleEmitters.Length - 1].ResetPreviousPos();

                m_hitting = true;


                Global.Game.Play2DSound(m_sfxFireCast, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
            }
        }

        protected Vector3 NewPosition(int _index)
        {
            float xOffset = 0;
            // The row index becomes a Y offset from the column base, and Z is fixed at 1.
            return new Vector3(m_position.X - xOffset, m_position.Y + _index, 1);
        }

        public void Stop()
        {
            // This turns off hitting and the column emitters and returns Update to moving mode.
            // The trail emitter is left to StopTrail, and the loop sound is skipped once Destroy
            // has disposed it.
            m_hitting = false;
            m_trailEnabled = false;

            for (int i = 0; i < m_particleEmitters.Length; ++i)
            {
                m_particleEmitters[i].Enabled = false;
            }

            if (!m_sfxInstance.IsDisposed)
            {
                m_sfxInstance.Stop();
            }
        }

        public void StopTrail()
        {
            if (m_trailEmitter != null)
            {
                m_trailEmitter.Enabled = false;
            }
        }

        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);

            // These use the same formulas as the constructor, so a new level takes effect at once.
            // The fade phase and timer carry on unchanged.
            m_damage = (int)Math.Round(FIRE_DAMAGE[m_level] * m_refineMultiplier);

            m_maxDistFromStart = FIRE_RANGE[m_level];

            m_color = Vector4.Zero;
        }
    }
}
