/*
 * Shows the sun dust sword power in the sword viewer, using one particle system fed by two
 * emitters at 0.4 and 0.8 of the way along the viewed sword. Both emitters take their rate from
 * PARTICLE_COUNTS by level, at construction and again through NewLevel. The level must therefore
 * be 0 to 5, and level 0 emits nothing. Update moves the emitters each frame, and DrawAdditive
 * draws with the viewer's own camera, not the game's.
 */
using Microsoft.Xna.Framework;

using Evnelio.Particles;

namespace Evnelio.SwordViewer
{
    class SunDustView : Power
    {
        // Effects
        protected SunDustFX1 m_sunDustFX1;

        // Attributes
        protected Vector3 m_position;

        // Arrays
        protected int[] CRIT_CHANCES = { 0, 10, 12, 14, 16, 18 };
        protected float[] DAMAGE_MULTIPLIERS = { 1f, 2f, 2.1f, 2.2f, 2.3f, 2.4f };
        protected int[] PARTICLE_COUNTS = { 0, 3, 6, 9, 12, 15 };

        // Emitters
        protected ParticleEmitter[] m_particleEmitter = new ParticleEmitter[2];

        public SunDustView(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            m_sunDustFX1 = new SunDustFX1(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_sunDustFX1.DrawOrder = (int)Global.DrawPriority.PlayerPowerGFX;

            // Both emitters feed the same particle system, which is updated and drawn once per
            // frame.
            m_particleEmitter[0] = new ParticleEmitter(m_sunDustFX1, PARTICLE_COUNTS[m_level], Vector3.Zero);
            m_particleEmitter[1] = new ParticleEmitter(m_sunDustFX1, PARTICLE_COUNTS[m_level], Vector3.Zero);

            m_sunDustFX1.Initialize();
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
        }

        public override void Destroy()
        {
            base.Destroy();

            m_sunDustFX1.Dispose();
            m_sunDustFX1 = null;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            m_position = Global.SwordViewer.SwordView.GetPositionAt(0.5f);

            m_sunDustFX1.Update(gameTime);

            for(int count = 0; count < m_particleEmitter.Length; count++)
            {
                m_particleEmitter[count].Update(gameTime, Global.SwordViewer.SwordView.GetPositionAt(0.4f * (count + 1)));
            }
        }

        public void DrawAdditive(GameTime gameTime)
        {
            m_sunDustFX1.SetCamera(Global.SwordViewer.View, Global.SwordViewer.Projection);
            m_sunDustFX1.Draw(gameTime, Global.ScreenManager.GraphicsDevice);
        }

        // Call when a new sword level is equipped and the effect should be updated
        public void NewLevel(int _level)
        {
            m_level = _level;
            // Only the emission rate changes here; the refine multiplier is not read again.
            m_particleEmitter[0].SetParticlePerSecond(PARTICLE_COUNTS[m_level]);
            m_particleEmitter[1].SetParticlePerSecond(PARTICLE_COUNTS[m_level]);
        }
    }
}
