/*
 * Sword-viewer poison effect made of three particle systems, each fed by its own emitter placed
 * along the sword. The level picks the base emission rate from PARTICLES_PER_SECOND; the second
 * emitter runs one particle per second faster and the third one slower, and all three stop at
 * level 0. Update moves the emitters onto the sword and advances the systems, and DrawAdditive
 * sets each system's camera before drawing it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Evnelio.Particles;

namespace Evnelio.SwordViewer
{
    /// <summary>
    /// Poison coating view
    /// </summary>
    class PoisonCoatingView : Power
    {
        // Effects
        protected PoisonFX1 m_poisonFX1;
        protected PoisonFX2 m_poisonFX2;
        protected PoisonFX3 m_poisonFX3;

        /// <summary>
        /// Particle emitters
        /// </summary>
        protected List<ParticleEmitter> m_particleEmitters = new List<ParticleEmitter>();

        /// <summary>
        /// Position
        /// </summary>
        protected Vector2 m_position;

        /// <summary>
        /// Position in 3D
        /// </summary>
        protected Vector3 m_position3d;

        /// <summary>
        /// Per-level tables indexed by m_level, so valid levels are 0–5; the level 0 entries are
        /// all zero.
        /// </summary>
        protected int[] POISON_DAMAGE = { 0, 1, 1, 2, 2, 3 };
        protected int[] POISON_TIME = { 0, 3, 4, 4, 5, 5 };
        protected int[] PARTICLES_PER_SECOND = { 0, 3, 6, 9, 12, 15 };

        /// <summary>
        /// The default of 15 is replaced in the constructor by the level's table entry.
        /// </summary>
        protected int m_particlesPerSecond = 15;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_level"></param>
        /// <param name="_refine"></param>
        public PoisonCoatingView(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
            m_particlesPerSecond = PARTICLES_PER_SECOND[m_level];
            

            m_poisonFX1 = new PoisonFX1(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonFX1.DrawOrder = 400;
            m_particleEmitters.Add(new ParticleEmitter(m_poisonFX1, m_particlesPerSecond, m_position3d));

            m_poisonFX2 = new PoisonFX2(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonFX2.DrawOrder = 410;
            // Example: level 3 gives rates 9, 10 and 8 for the three emitters, and level 1 gives
            // 3, 4 and 2.
            m_particleEmitters.Add(new ParticleEmitter(m_poisonFX2, m_level == 0 ? 0 : m_particlesPerSecond + 1, m_position3d));

            m_poisonFX3 = new PoisonFX3(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonFX3.DrawOrder = 420;
            m_particleEmitters.Add(new ParticleEmitter(m_poisonFX3, m_level == 0 ? 0 : m_particlesPerSecond - 1, m_position3d));

            // The systems are initialized only after all three emitters have been created around
            // them.
            m_poisonFX1.Initialize();
            m_poisonFX2.Initialize();
            m_poisonFX3.Initialize();
        }

        /// <summary>
        /// Destroy
        /// </summary>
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

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // The 3D position is sampled at 0.3 along the sword, and its X and Y become the 2D
            // position.
            m_position3d = Global.SwordViewer.SwordView.GetPositionAt(0.3f);
            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;
            
            if (m_particleEmitters.Count > 0)
            {
                for (int p = 0; p < m_particleEmitters.Count; p++)
                {
                    // Emitter p is placed at sword position 0.25 × (p + 1), which gives 0.25, 0.5
                    // and 0.75.
                    m_particleEmitters[p].Update(gameTime, Global.SwordViewer.SwordView.GetPositionAt(0.25f * (p + 1)));
                }
            }

            m_poisonFX1.Update(gameTime);
            m_poisonFX2.Update(gameTime);
            m_poisonFX3.Update(gameTime);
        }

        /// <summary>
        /// Draw additively on top of everything
        /// </summary>
        /// <param name="gameTime"></param>
        public void DrawAdditive(GameTime gameTime)
        {
            // Each system needs the sword viewer's current camera before it draws.
            m_poisonFX1.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);
            m_poisonFX2.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);
            m_poisonFX3.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);

            m_poisonFX1.Draw(gameTime);
            m_poisonFX2.Draw(gameTime);
            m_poisonFX3.Draw(gameTime);
        }

        public void NewLevel(int _level)
        {
            m_level = _level;
            m_particlesPerSecond = PARTICLES_PER_SECOND[m_level];
            // Indices 0–2 rely on the constructor adding exactly three emitters in this order, and
            // the same ±1 offsets and level-0 rule are applied again here.
            m_particleEmitters[0].SetParticlePerSecond(m_particlesPerSecond);
            m_particleEmitters[1].SetParticlePerSecond(m_level == 0 ? 0 : m_particlesPerSecond + 1);
            m_particleEmitters[2].SetParticlePerSecond(m_level == 0 ? 0 : m_particlesPerSecond - 1);
        }


    }
}
