/*
 * Runs a soul-collecting power: Launch sends pooled souls from a position to the player, and each
 * arriving soul adds to a count. Up to three counter emitters orbit above the player as the count
 * grows. When the count reaches the maximum, it resets and the counters fly into the player; once
 * all three are close, the player heals by 1. While that absorption runs, launches and arriving
 * souls are ignored. SetLevel clears every soul and counter.
 */
using Microsoft.Xna.Framework;
using Evnelio.Particles;
using Microsoft.Xna.Framework.Audio;

namespace Evnelio
{
    class SoulSyphon : Power
    {
        /// <summary>
        /// About a third of a full turn in radians, so the three counters sit roughly evenly around
        /// the circle.
        /// </summary>
        protected const float COUNTER_ANGLE_OFFSET = 2.09f;

        protected Vector2 m_position = Vector2.Zero;
        /// <summary>
        /// Far-off position for souls and counters until the player is tracked.
        /// </summary>
        protected Vector3 m_defaultPosition = new Vector3(-9999, -9999, 0);
        protected Vector3 m_position3d;

        protected Soul[] m_souls = new Soul[5];

        /// <summary>
        /// Indexed by level, so the level must be within 0 to 5; level 0 launches nothing.
        /// </summary>
        protected int[] SOULS_PER_MOB = { 0, 1, 2, 3, 4, 5 };

        protected int m_currentSoul;
        protected int m_soulCounters;
        protected int m_soulMax = 15;

        protected SyphonFX m_syphonFX;
        protected SyphonCounterFX m_syphonCounterFX;
        protected ParticleEmitter[] m_counterEmitters = new ParticleEmitter[3];
        protected Vector3 m_counterOffset = new Vector3(0, 4.5f, 0);
        protected float m_angle;
        protected bool m_absorbing;

        protected SoundEffect m_sfxSyphon;

        public SoulSyphon( int _level)
        {
            m_level = _level;

            m_syphonFX = new SyphonFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);

            m_position3d = m_defaultPosition;

            for (int i = 0; i < m_souls.Length; i++)
            {
                m_souls[i] = new Soul();
                // All five souls share one particle system, each through its own emitter.
                m_souls[i].TrailEmitter = new ParticleEmitter(m_syphonFX, 40, m_position3d);
                m_souls[i].Position = m_position3d;
                m_souls[i].Syphon = this;
                m_souls[i].TrailEmitter.Enabled = false;
            }

            m_syphonCounterFX = new SyphonCounterFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);

            for(int i = 0; i < m_counterEmitters.Length; i++ )
            {
                m_counterEmitters[i] = new ParticleEmitter(m_syphonCounterFX, 1, m_position3d);
                m_counterEmitters[i].Enabled = false;
            }

            m_syphonFX.Initialize();
            m_syphonCounterFX.Initialize();
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
            m_sfxSyphon = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_soulsyphon");
        }

        protected override void LateInit()
        {
            base.LateInit();
        }

        public override void Destroy()
        {
            base.Destroy();
            m_syphonFX.Dispose();
            m_syphonCounterFX.Dispose();
            Global.ScreenManager.Game.Components.Remove(m_syphonFX);
            Global.ScreenManager.Game.Components.Remove(m_syphonCounterFX);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Updated first, so the counters orbit, and later gather at, the point above the
            // player for this frame.
            m_position3d = Global.Game.Player.Position3d + m_counterOffset;

            for (int i = 0; i < m_souls.Length; i++)
            {
                m_souls[i].Update(gameTime);
            }

            m_syphonFX.Update(gameTime);
            m_syphonCounterFX.Update(gameTime);

            if (!m_absorbing)
            {
                Vector2 center = new Vector2(m_position3d.X, m_position3d.Z);
                // The orbit speeds up with the count: at 10 counters the angle advances by 4
                // radians per unit of DeltaTime.
                m_angle += Global.Game.DeltaTime * m_soulCounters * 0.4f;

                Vector2 pos;
                for (int i = 0; i < m_counterEmitters.Length; i++)
                {
                    pos = Global.PointOnCircle(center, 1, m_angle + COUNTER_ANGLE_OFFSET * i);
                    m_counterEmitters[i].Update(gameTime, new Vector3(pos.X, m_position3d.Y, pos.Y));
                }
            }
            else
            {
                Vector3 playerPos = Global.Game.Player.Position3d;
                Vector3 pos;

                int counterCount = 0;
                for (int i = 0; i < m_counterEmitters.Length; i++)
                {
                    pos = m_counterEmitters[i].Position;
                    // Each frame closes a fixed share of the remaining gap: with DeltaTime 0.02
                    // that is 6%, so the counters ease in rather than move at a set speed.
                    pos += (playerPos - pos) * Global.Game.DeltaTime * 3;

                    m_counterEmitters[i].Update(gameTime, pos);

                    // 9 is 3 squared: a counter within 3 units of the player counts as absorbed.
                    if (Vector3.DistanceSquared(playerPos, pos) < 9)
                    {
                        counterCount++;
                    }
                }

                if (counterCount >= m_counterEmitters.Length)
                {
                    m_absorbing = false;
                    Global.Game.Player.Heal(1);
                    for (int i = 0; i < m_counterEmitters.Length; i++)
                    {
                        m_counterEmitters[i].Enabled = false;
                        m_counterEmitters[i].SetParticlePerSecond(0);
                    }
                }
            }

            m_syphonFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_syphonCounterFX.SetCamera(Global.Game.View, Global.Game.Projection);
        }

        public void Draw(GameTime gameTime)
        {
            m_syphonFX.Draw(gameTime);
            m_syphonCounterFX.Draw(gameTime);
        }

        public void Launch(Vector3 _position)
        {
            // Souls are reused in a ring of five; a sixth launch restarts the first soul even if
            // it is still flying.
            if (!m_absorbing && m_level != 0)
            {
                m_souls[m_currentSoul].Launch(_position, SOULS_PER_MOB[m_level]);
                m_currentSoul++;

                if (m_currentSoul >= m_souls.Length)
                {
                    m_currentSoul = 0;
                }
            }
        }

        public void SoulArrived(int _amount)
        {
            if (!m_absorbing)
            {
                m_soulCounters += _amount;

                // Excess is discarded: at 14 counters, a soul worth 3 brings the total to 17,
                // which still resets to 0.
                if (m_soulCounters >= m_soulMax)
                {
                    m_soulCounters = 0;
                    m_absorbing = true;

                    for (int i = 0; i < m_counterEmitters.Length; i++)
                    {
                        m_counterEmitters[i].Enabled = true;
                        m_counterEmitters[i].SetParticlePerSecond(35);
                        // 4 is 2 squared: a counter further than 2 units from the point above the
                        // player starts its flight from that point instead.
                        if (Vector3.DistanceSquared(m_counterEmitters[i].Position, m_position3d) > 4)
                        {
                            m_counterEmitters[i].Position = m_position3d;
                        }
                    }
                }
                else if (!m_absorbing)
                {
                    for (int i = 0; i < m_counterEmitters.Length; i++)
                    {
                        // Counter i lights once the count exceeds 5 times i: at 7 counters the
                        // first two are on.
                        m_counterEmitters[i].Enabled = m_soulCounters > i * 5;
                        
                        m_counterEmitters[i].SetParticlePerSecond(60 );
                    }
                }
            }
        }

        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);

            // Returns the power to an empty state, so no soul keeps flying and no counter stays
            // shown after a level change.
            m_currentSoul = 0;
            m_soulCounters = 0;
            m_absorbing = false;
            for (int i = 0; i < m_souls.Length; i++)
            {
                m_souls[i].Amount = 0;
                m_souls[i].TrailEmitter.Enabled = false;
            }

            for (int i = 0; i < m_counterEmitters.Length; i++)
            {
                m_counterEmitters[i].Enabled = false;
                m_counterEmitters[i].SetParticlePerSecond(0);
            }
        }
    }
}
