/*
 * A sword power that grows dark tendrils while the player blocks, damages enemies in front of the
 * player every half second, and builds a darkness count. That count tints the player and, once
 * full, hurts the player. The owner calls Update each frame with the blocking state. A change to
 * blocking calls Launch, and a change away calls Stop. UpdateParticles then moves three tendril
 * emitters along the sword, and UpdateHit runs the timed attack and the darkness counter.
 * DrawAlpha renders the particle systems and a scrolling darkness mesh on the sword. Level-indexed
 * arrays set range, damage, darkness limit and color, so levels must be 0 to 5.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Evnelio.Particles;
using Evnelio.Physics;

namespace Evnelio
{
    class DemonBlood : Power
    {
        // Constants
        protected const int TENDRILS_PER_SECOND = 70;
        protected const float HIT_HEIGHT = 5f;

        // Arrays
        protected int[] TENDRIL_RANGE = { 0, 3, 4, 5, 5, 6 };
        protected int[] TENDRIL_DAMAGE = { 0, 4, 5, 6, 7, 8 };
        protected int[] MAX_DARKNESS = { 0, 10, 10, 12, 12, 14 };
        protected float[] COLORS = { 0f, 0f, 0.4f, 0.6f, 0.8f, 1f };

        // Particle Effects
        protected int m_particlesPerSecond;
        protected DemonFX1 m_demonFX1;
        protected DemonFX2 m_demonFX2;
        protected DemonFX3 m_demonFX3;
        protected float m_fxLerpValue;

        // Darkness
        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        protected Vector4 m_color;
        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Matrix m_rotationMatrix;

        // Extra collision stuff
        protected bool m_hitting;
        protected bool m_firstHitCanceled;
        protected Polygon m_hitPolygon = new Polygon();
        protected float m_hitTimer;
        protected float m_fadeTimer;

        // Darkness Counter
        protected int m_darknessCounters;
        protected Vector3 m_defaultAmbient;
        /// <summary>
        /// The ambient color the player's tint is blended toward as darkness builds.
        /// </summary>
        protected Vector3 m_damageAmbient = Vector3.One;
        protected ParticleEmitter m_darknessMaxEmitter;
        protected DemonMaxFX m_darknessMaxFX;
        protected int m_darknessMaxParticuleNum;

        // Attributes
        protected int m_hitAmountSoul;

        // Lists
        protected List<ParticleEmitter> m_tendrilEmitters = new List<ParticleEmitter>();
        /// <summary>
        /// These three lists run in step with m_tendrilEmitters: entry i of each belongs to emitter
        /// i.
        /// </summary>
        protected List<Vector3> m_fxPosition = new List<Vector3>();
        protected List<Vector3> m_fxBasePosition = new List<Vector3>();
        protected List<float> m_fxAmplitude = new List<float>();
        
        // Scrolling Texture
        protected Vector2 m_textureCoords = Vector2.Zero;
        protected Vector2 m_textureSpeed = new Vector2(0f, 1f);
        protected Vector2 m_textureMax = new Vector2(0f, 1f);

        // Sound
        protected SoundEffect m_sfxDemon;

        // Variables
        protected int m_damage = 6;
        protected float m_tendrilSpeed = 10f;
        protected float m_tendrilRange = 6f;
        protected float m_tendrilMaxRange = 10f;
        protected float m_hitTime = 0.5f;
        protected float m_fadeTime = 3f;
        protected int m_darknessMax = 7;

        public DemonBlood(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            // Set Variables to New Level
            m_tendrilRange = TENDRIL_RANGE[m_level];
            // Damage is the level's base value times the refine multiplier, rounded: level 3 with
            // refine 1.5 gives 6 × 1.5 = 9.
            m_damage = (int)Math.Round(TENDRIL_DAMAGE[m_level] * m_refineMultiplier);
            m_darknessMax = MAX_DARKNESS[m_level];
            // All four components, alpha included, take the level's value, so levels 0 and 1 pass
            // (0, 0, 0, 0) to the shader.
            m_color = new Vector4(COLORS[m_level]);

            // At level 0 the idle emission rate stays at its default of 0.
            if (this.Level != 0)
            {
                m_darknessMaxParticuleNum = 100;
                m_particlesPerSecond = 10;
            }

            // Initialize Effects
            m_demonFX1 = new DemonFX1(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_demonFX1.DrawOrder = (int)Global.DrawPriority.Splatter;
            m_demonFX1.Initialize();
            // Each emitter gets matching slots in the position, base position and amplitude lists.
            m_tendrilEmitters.Add(new ParticleEmitter(m_demonFX1, m_particlesPerSecond, m_position3d));
            m_fxPosition.Add(Vector3.Zero);
            m_fxBasePosition.Add(Vector3.Zero);
            m_fxAmplitude.Add(0f);

            m_demonFX2 = new DemonFX2(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_demonFX2.DrawOrder = (int)Global.DrawPriority.Splatter;
            m_demonFX2.Initialize();
            m_tendrilEmitters.Add(new ParticleEmitter(m_demonFX2, m_particlesPerSecond, m_position3d));
            m_fxPosition.Add(Vector3.Zero);
            m_fxBasePosition.Add(Vector3.Zero);
            m_fxAmplitude.Add(0f);

            m_demonFX3 = new DemonFX3(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_demonFX3.DrawOrder = (int)Global.DrawPriority.Splatter;
            m_demonFX3.Initialize();
            m_tendrilEmitters.Add(new ParticleEmitter(m_demonFX3, m_particlesPerSecond, m_position3d));
            m_fxPosition.Add(Vector3.Zero);
            m_fxBasePosition.Add(Vector3.Zero);
            m_fxAmplitude.Add(0f);

            m_darknessMaxFX = new DemonMaxFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_darknessMaxFX.DrawOrder = (int)Global.DrawPriority.Splatter;
            m_darknessMaxFX.Initialize();
            // The darkness emitter starts silent; UpdateHit raises its rate as darkness builds.
            m_darknessMaxEmitter = new ParticleEmitter(m_darknessMaxFX, 0f, m_position3d);

            foreach (ParticleEmitter emitter in m_tendrilEmitters)
            {
                emitter.ParentToEmitter = true;
            }

            // Load Model
            m_model = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordDarkness");
            m_texture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_swordDarkness");
            // Cloned so the parameters set in DrawBillboard stay on this power's own copy and not
            // on the shared loaded asset.
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColorScrolling").Clone();

            // Create Hit Polygon
            m_hitPolygon.Points.Add(Vector2.Zero);
            m_hitPolygon.Points.Add(new Vector2(0f, HIT_HEIGHT));
            m_hitPolygon.Points.Add(new Vector2(m_tendrilRange, 0f));
            m_hitPolygon.Points.Add(new Vector2(m_tendrilRange, HIT_HEIGHT));
            m_hitPolygon.BuildEdgesOrdered();
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
            m_sfxDemon = Global.ScreenManager.Game.Content.Load<SoundEffect>
                ("Audio/Sounds/sfx_demonblood");
        }

        protected override void LateInit()
        {
            base.LateInit();

            // Captured once as the tint used at zero darkness.
            m_defaultAmbient = Global.Game.Player.Ambient;
        }

        public override void Destroy()
        {
            base.Destroy();

            m_demonFX1.Dispose();
            m_demonFX2.Dispose();
            m_demonFX3.Dispose();
            m_darknessMaxFX.Dispose();
            m_effect.Dispose();
            // With these fields nulled, Update and DrawAlpha must not be called after Destroy.
            m_demonFX1 = null;
            m_demonFX2 = null;
            m_demonFX3 = null;
            m_darknessMaxFX = null;
        }

        public virtual void Update(GameTime gameTime, bool _blocking)
        {
            // Logic for Hit
            if (_blocking && !m_hitting)
            {
                // Launch and Stop run only when the blocking state changes, not on every frame.
                Launch();
            }
            else if (!_blocking && m_hitting)
            {
                Stop();
            }
            
            m_lastPosition = m_position;
            m_position3d = Global.Game.Player.Sword.Position3d;
            m_position = Global.Game.Player.Sword.Position;

            UpdateParticles(gameTime);

            // UpdateHit divides by m_darknessMax, which is 0 at level 0, so skipping it here keeps
            // level 0 away from that division.
            if(m_level != 0)
            {
                UpdateHit(gameTime);
            }
            
            // Scroll Texture
            m_textureCoords += m_textureSpeed * Global.Game.DeltaTime;

            // Y rises by 1 per second and resets at 1, giving a one-second loop.
            if (m_textureCoords.Y >= m_textureMax.Y)
            {
                m_textureCoords = Vector2.Zero;
            }

            // Update Particles
            m_demonFX1.Update(gameTime);
            m_demonFX2.Update(gameTime);
            m_demonFX3.Update(gameTime);
            m_darknessMaxFX.Update(gameTime);

            base.Update(gameTime);
        }

        public void UpdateParticles(GameTime gameTime)
        {
            // Check if Emitter Exists
            if (m_tendrilEmitters.Count > 0)
            {
                int index; // (for loop)

                // Update Emitter Position
                if (m_hitting)
                {
                    // The tendril extent grows at twice m_tendrilSpeed, 20 units a second, and
                    // wraps at m_tendrilMaxRange of 10, so each sweep lasts half a second.
                    m_fxLerpValue += Global.Game.DeltaTime * m_tendrilSpeed * 2;
                    if (m_fxLerpValue >= m_tendrilMaxRange)
                    {
                        m_fxLerpValue = 0f;
                        // Launch leaves the emitters off and this flag false, so tendrils first
                        // appear once the first sweep has ended.
                        m_firstHitCanceled = true;

                        for (index = 0; index < m_fxAmplitude.Count; index++)
                        {
                            // Random.Next(10) gives 0 to 9, so each amplitude is 1.0 to 1.9 and
                            // every sweep waves at a new frequency.
                            m_fxAmplitude[index] = (Global.Game.Random.Next(10) * 0.1f) + 1;
                            m_tendrilEmitters[index].Enabled = true;
                        }
                    }
                }

                Vector3 tempPos = Vector3.Zero;
                float yPos = 0f;

                // Update Emitters
                for (int count = 0; count < m_tendrilEmitters.Count; count++)
                {
                    // Emitters sit at 0.2, 0.4 and 0.6 of the sword, and their bases are spread a
                    // further 0.5 per index in the facing direction.
                    tempPos = Global.Game.Player.Sword.GetPositionAt(0.2f * (count + 1));
                    tempPos.X += 0.5f * count * Global.Game.Player.GetFacing();
                    m_fxBasePosition[count] = tempPos;

                    // While idle, the emitters follow the sword points without the spread; while
                    // hitting, before the first sweep ends, their positions are left unchanged.
                    if(!m_hitting)
                    {
                        m_fxPosition[count] = Global.Game.Player.Sword.GetPositionAt(0.2f * (count + 1));
                    }
                    else if(m_firstHitCanceled)
                    {
                        // Disable Emitters
                        if (m_fxLerpValue >= m_tendrilRange)
                        {
                            // Past the level's tendril range the emitter stays off until the next
                            // sweep turns it back on; at level 5 that is from 6 units to the wrap
                            // at 10.
                            m_tendrilEmitters[count].Enabled = false;
                        }

                        // Even emitters follow a cosine that climbs with distance and odd ones a
                        // sine that falls: index 0 at extent 2 with amplitude 1.5 gives cos(3) +
                        // 0.8 ≈ -0.19, halved to about -0.095 above the base.
                        if (count % 2 == 0)
                        {
                            yPos = (float)(Math.Cos(
                                m_fxLerpValue * m_fxAmplitude[count]))
                                + m_fxLerpValue * 0.4f;
                        }
                        else
                        {
                            yPos = (float)(Math.Sin(
                                m_fxLerpValue * m_fxAmplitude[count]))
                                - m_fxLerpValue * 0.4f;
                        }
                        
                        yPos *= 0.5f;

                        // The tendril reaches out from its base by the current extent in the
                        // facing direction.
                        tempPos.X = m_fxBasePosition[count].X + m_fxLerpValue
                            * Global.Game.Player.GetFacing();
                        tempPos.Y = m_fxBasePosition[count].Y + yPos;
                        tempPos.Z = m_fxBasePosition[count].Z;

                        m_fxPosition[count] = tempPos;
                    }

                    // Update
                    m_tendrilEmitters[count].Update(gameTime, m_fxPosition[count]);
                }
            }
        }
        
        public void UpdateHit(GameTime gameTime)
        {
            // Timing
            if(m_hitTimer <= m_hitTime)
            {
                // The timer stops growing once past m_hitTime and is reset when the tick below
                // fires.
                m_hitTimer += Global.Game.DeltaTime;
            }

            // Fading of Particles
            if (m_darknessCounters > 0)
            {
                // Darkness decays only while not hitting, by one count every m_fadeTime (3
                // seconds).
                if (!m_hitting)
                {
                    if (m_fadeTimer <= m_fadeTime)
                    {
                        m_fadeTimer += Global.Game.DeltaTime;
                    }

                    if (m_fadeTimer >= m_fadeTime)
                    {
                        m_fadeTimer = 0f;
                        m_darknessCounters--;

                        if (m_darknessCounters == 0)
                        {
                            m_darknessMaxEmitter.SetParticlePerSecond(0);
                        }
                        else if (m_darknessCounters < m_darknessMax)
                        {
                            // Integer division: 5 counts give 2 particles a second, and 1 count
                            // gives 0.
                            m_darknessMaxEmitter.SetParticlePerSecond(m_darknessCounters / 2);
                        }
                    }

                }
            }
            // The darkness emitter stays 2.5 units above the player even when idle.
            m_darknessMaxEmitter.Update(gameTime, Global.Game.Player.Position3d + new Vector3(0f, 2.5f, 0f));
            
            
            // Ticks every m_hitTime (0.5 seconds). The attack and the darkness gain happen only
            // while hitting, but the ambient tint updates on every tick.
            if(m_hitTimer >= m_hitTime)
            {
                m_hitTimer = 0f;

                // Attack if Hitting, Otherwise Guard
                if (m_hitting)
                {
                    Vector2 corner = Vector2.Zero;

                    // Play Sound
                    Global.Game.Play2DSound(m_sfxDemon,
                        Global.Game.RandomFloat(-0.2f, 0.2f), m_position);

                    // Update Hit Polygon Width
                    corner = Global.Game.Player.Position;
                    // The hit area is a rectangle starting at the player's position, HIT_HEIGHT
                    // tall and one unit longer than the tendril range in the facing direction,
                    // with its points listed around the outline.
                    m_hitPolygon.Points[0] = corner;
                    corner.Y = corner.Y + HIT_HEIGHT; 
                    m_hitPolygon.Points[1] = corner;
                    corner.X = Global.Game.Player.Position.X +
                        ((m_tendrilRange + 1f) * Global.Game.Player.GetFacing());
                    m_hitPolygon.Points[2] = corner;
                    corner.Y = Global.Game.Player.Position.Y;
                    m_hitPolygon.Points[3] = corner;

                    // Check for Hit
                    PolygonCollisionResult result;
                    Polygon collider;
                    Vector2 velocity = Vector2.Zero;
                    for (int index = 0; index < Global.Game.ColliderList.Count; index++)
                    {
                        collider = Global.Game.ColliderList[index];
                        result = CollisionDetection.PolygonCollision(
                            ref m_hitPolygon, ref collider, ref velocity);

                        if (result.WillIntersect && collider.Tag == "Enemy")
                        {
                            // The counter alternates across all hits and ticks: one hit is
                            // counted, and the next launches a soul syphon at that enemy and
                            // resets the counter.
                            if (m_hitAmountSoul == 1)
                            {
                                // Enemies are read at index - 1, so the code relies on each
                                // enemy's collider sitting one place after that enemy's index.
                                Global.Game.Player.LaunchSoulSyphon(Global.Game.GetEnemy(index - 1).Polygon.Center3d);
                                m_hitAmountSoul = 0;
                            }
                            else
                            {
                                // Register Hit for Soul Syphon
                                m_hitAmountSoul++;
                            }

                            Global.Game.GetEnemy(index - 1).Damage(m_damage);
                        }
                    }

                    // A tick that finds darkness full costs the player 1 health and clears the
                    // count; at level 1 (limit 10) this is the eleventh tick, about 5.5 seconds of
                    // holding.
                    if (m_darknessCounters >= m_darknessMax)
                    {
                        Global.Game.Player.Damage(1);
                        m_darknessCounters = 0;
                        m_darknessMaxEmitter.SetParticlePerSecond(0);
                    }
                    else
                    {
                        if (m_darknessCounters == 0)
                        {
                            // Starting from empty, the emitter's leftover time is cleared so its
                            // emission starts fresh.
                            m_darknessMaxEmitter.ResetTimeLeftOver();
                        }

                        m_darknessCounters++;
                        m_fadeTimer = 0f;

                        if (m_darknessCounters < m_darknessMax)
                        {
                            m_darknessMaxEmitter.SetParticlePerSecond(m_darknessCounters / 2);
                        }
                        else
                        {
                            // At the limit the emitter runs at the system's full particle count
                            // for the tick before the damaging one.
                            m_darknessMaxEmitter.SetParticlePerSecond(m_darknessMaxEmitter.ParticleSystem.Settings.MaxParticles);
                        }
                    }
                }
                // The tint moves linearly with darkness: 5 of 10 counts gives the midpoint between
                // the default ambient and white.
                Global.Game.Player.Ambient = Vector3.Lerp(m_defaultAmbient, m_damageAmbient, (float)m_darknessCounters / m_darknessMax);
            }
        }

        public void DrawAlpha(GameTime gameTime)
        {
            m_demonFX1.SetCamera(Global.Game.View, Global.Game.Projection);
            m_demonFX2.SetCamera(Global.Game.View, Global.Game.Projection);
            m_demonFX3.SetCamera(Global.Game.View, Global.Game.Projection);
            m_darknessMaxFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_demonFX1.Draw(gameTime);
            m_demonFX2.Draw(gameTime);
            m_demonFX3.Draw(gameTime);
            m_darknessMaxFX.Draw(gameTime);
            // The billboard is drawn after the four particle systems.
            this.DrawBillboard(gameTime);
        }

        protected void DrawBillboard(GameTime gameTime)
        {
            // Get Texture Mesh
            ModelMesh mesh = m_model.Meshes[0];

            // Create Rotation Matrix
            m_rotationMatrix = Matrix.CreateFromQuaternion(Global.Game.Player.Sword.ProcessedRotation);
            
            // Set Matrices
            m_effect.Parameters["view"].SetValue(Global.Game.View);
            m_effect.Parameters["projection"].SetValue(Global.Game.Projection);
            // Y is squashed to 0.95, then the mesh's bone transform, the sword's rotation and the
            // sword's position are applied.
            m_effect.Parameters["world"].SetValue(Global.Game.World * Matrix.CreateScale(new Vector3(1f, 0.95f, 1f)) * mesh.ParentBone.Transform *
                m_rotationMatrix *  Matrix.CreateTranslation(m_position3d));// Texture

            m_effect.Parameters["modelTexture"].SetValue(m_texture);
            m_effect.Parameters["textureScrolling"].SetValue(m_textureCoords);

            // Color
            m_effect.Parameters["color"].SetValue(m_color);

            // Set Effect
            mesh.MeshParts[0].Effect = m_effect;

            // Draw Mesh
            mesh.Draw();
        }

        public void Launch()
        {
            m_hitting = true;
            m_fxLerpValue = 0f;
            m_hitTimer = 0f;

            // Update Tendril Emitters
            foreach (ParticleEmitter emitter in m_tendrilEmitters)
            {
                emitter.ResetTimeLeftOver();
                // The hitting rate is set now, but the emitters stay disabled until
                // UpdateParticles finishes the first sweep.
                emitter.SetParticlePerSecond(TENDRILS_PER_SECOND);
                emitter.Enabled = false;
            }

            m_firstHitCanceled = false;
        }

        public void Stop()
        {
            m_hitting = false;

            // Update Tendril Emitters
            foreach (ParticleEmitter emitter in m_tendrilEmitters)
            {
                // Back to the idle rate, which is 0 at level 0.
                emitter.SetParticlePerSecond(m_particlesPerSecond);
                emitter.Enabled = true;
            }
        }

        /// <summary>
        /// Repeats the constructor's level setup and clears the darkness count, so the next hit
        /// tick returns the tint to the default ambient.
        /// </summary>
        public override void SetLevel(int _level, float _refine)
        {
            // Set Base Variables
            base.SetLevel(_level, _refine);

            // Level 0 zeroes the idle rates; any other level gives the constructor's rates.
            if(this.Level == 0)
            {
                m_darknessMaxParticuleNum = 0;
                m_particlesPerSecond = 0;
            }
            else
            {
                m_darknessMaxParticuleNum = 100;
                m_particlesPerSecond = 10;
            }

            // Update Tendril Emitters
            for(int index = 0; index < m_tendrilEmitters.Count; index++)
            {
                m_tendrilEmitters[index].SetParticlePerSecond(
                    m_particlesPerSecond);
            }

            // Set Variables to New Level
            m_tendrilRange = TENDRIL_RANGE[m_level];
            m_damage = (int)Math.Round(TENDRIL_DAMAGE[m_level] * m_refineMultiplier);
            m_darknessMax = MAX_DARKNESS[m_level];
            m_color = new Vector4(COLORS[m_level]);
            m_darknessCounters = 0;
        }
    }
}
