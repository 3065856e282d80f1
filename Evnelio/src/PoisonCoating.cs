/*
 * Runs the poison coating power: it picks damage, poison duration and particle rates from
 * per-level tables, keeps three poison particle effects running along the player's sword, and adds
 * poison stacks to enemies. The constructor and SetLevel derive their values from the level in the
 * same way, and SetLevel relies on the three emitters the constructor added, in that order. Each
 * frame, Update moves the emitters along the sword and steps the effects, and DrawAdditive renders
 * them with the game's camera. Destroy disposes the effects and sets their fields to null, so
 * Update and DrawAdditive must not run after it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Evnelio.Particles;

namespace Evnelio
{
    /// <summary>
    /// the PoisonCoating class handles the particle FX when coating a sword.
    /// </summary>
    class PoisonCoating : Power
    {
        protected PoisonFX1 m_poisonFX1;
        protected PoisonFX2 m_poisonFX2;
        protected PoisonFX3 m_poisonFX3;

        protected Vector2 m_position;
        protected Vector3 m_position3d;

        /// <summary>
        /// These tables are indexed by level, so the level must be 0 to 5 or the constructor and
        /// SetLevel throw; level 0 gives no damage, no poison time and no particles.
        /// </summary>
        protected int[] POISON_DAMAGE = new int[] { 0, 1, 1, 2, 2, 3 };
        protected int[] POISON_TIME = new int[] { 0, 3, 4, 4, 5, 5 };
        protected int[] PARTICLES_PER_SECOND = new int[] { 0, 3, 6, 9, 12, 15 };
        protected int m_particlesPerSecond = 15;

        protected List<ParticleEmitter> m_particleEmitters = new List<ParticleEmitter>();

        protected int m_damage = 1;
        protected float m_time = 5;

        protected float m_hitTime = 1;

        public PoisonCoating(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
            // Damage is the table value times the refine multiplier, rounded with Math.Round,
            // which rounds halves to even: level 3 at refine 1.25 gives 2 * 1.25 = 2.5, which
            // becomes 2.
            m_damage = (int)Math.Round(POISON_DAMAGE[m_level] * m_refineMultiplier);
            m_time = POISON_TIME[m_level];
            m_particlesPerSecond = PARTICLES_PER_SECOND[m_level];

            // Build the particle FX.
            m_poisonFX1 = new PoisonFX1(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonFX1.DrawOrder = 400;
            // m_position3d still holds its default value here; the first Update places every
            // emitter on the sword.
            m_particleEmitters.Add(new ParticleEmitter(m_poisonFX1, m_particlesPerSecond, m_position3d));

            m_poisonFX2 = new PoisonFX2(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonFX2.DrawOrder = 410;
            // The second and third emitters run one particle per second above and below the first,
            // so level 3 gives rates of 9, 10 and 8; at level 0 all three are zero.
            m_particleEmitters.Add(new ParticleEmitter(m_poisonFX2, m_level == 0 ? 0 : m_particlesPerSecond + 1, m_position3d));

            m_poisonFX3 = new PoisonFX3(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonFX3.DrawOrder = 420;
            m_particleEmitters.Add(new ParticleEmitter(m_poisonFX3, m_level == 0 ? 0: m_particlesPerSecond - 1, m_position3d));

            m_poisonFX1.Initialize();
            m_poisonFX2.Initialize();
            m_poisonFX3.Initialize();
        }

        public override void Destroy()
        {
            base.Destroy();
            m_poisonFX1.Dispose();
            m_poisonFX2.Dispose();
            m_poisonFX3.Dispose();
            m_poisonFX1 = null;
            m_poisonFX2 = null;
            m_poisonFX3 = null;
        }

        public override void Update(GameTime gameTime)
        {
            m_position3d = Global.Game.Player.Sword.GetPositionAt(0.3f);
            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;

            if (m_particleEmitters.Count > 0)
            {
                for (int i = 0; i < m_particleEmitters.Count; i++)
                {
                    // Emitter i is placed at 0.25 * (i + 1) along the sword, which spreads the
                    // three at 0.25, 0.5 and 0.75.
                    m_particleEmitters[i].Update(gameTime, Global.Game.Player.Sword.GetPositionAt(0.25f * (i + 1)));
                }
            }
            m_poisonFX1.Update(gameTime);
            m_poisonFX2.Update(gameTime);
            m_poisonFX3.Update(gameTime);
        }

        public void DrawAdditive(GameTime gameTime)
        {
            m_poisonFX1.SetCamera(Global.Game.View, Global.Game.Projection);
            m_poisonFX2.SetCamera(Global.Game.View, Global.Game.Projection);
            m_poisonFX3.SetCamera(Global.Game.View, Global.Game.Projection);

            m_poisonFX1.Draw(gameTime);
            m_poisonFX2.Draw(gameTime);
            m_poisonFX3.Draw(gameTime);
        }

        public List<ParticleEmitter> ParticleEmitters
        {
            get{return m_particleEmitters;}
        }

        public PoisonFX1 PFX1
        {
            get { return m_poisonFX1; }
        }

        public PoisonFX2 PFX2
        {
            get { return m_poisonFX2; }
        }

        public PoisonFX3 PFX3
        {
            get { return m_poisonFX3; }
        }

        public void Launch(int _index)
        {
            // Index 0 or level 0 applies nothing; otherwise the index is lowered by one to pick
            // the enemy, and m_hitTime is passed for both timing arguments.
            if (_index > 0 && m_level > 0)
            {
                Global.Game.GetEnemy(_index - 1).AddPoisonStack(m_damage, m_time, m_hitTime, m_hitTime);
            }
        }

        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);
            m_damage = (int)Math.Round(POISON_DAMAGE[m_level] * m_refineMultiplier);
            m_time = POISON_TIME[m_level];
            m_particlesPerSecond = PARTICLES_PER_SECOND[m_level];

            // These are the same rate rules as the constructor, so after a level change the rates
            // match those of a newly built coating.
            m_particleEmitters[0].SetParticlePerSecond(m_particlesPerSecond);
            m_particleEmitters[1].SetParticlePerSecond(m_level == 0 ? 0 : m_particlesPerSecond + 1);
            m_particleEmitters[2].SetParticlePerSecond(m_level == 0 ? 0 : m_particlesPerSecond - 1);
        }
    }
}
