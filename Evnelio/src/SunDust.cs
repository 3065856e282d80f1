/*
 * A sword power that trails particles from two points on the player's sword. On a chance set by
 * its level it deals multiplied damage, plays a sound and shows a burst of lens flares. The
 * constructor builds the particle system, two emitters and twelve flare effects. Update moves them
 * with the sword each frame, DrawAdditive draws them, and Launch applies the damage of each hit.
 * Level and refine choose values from three tables indexed by level 0 to 5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Evnelio.Particles;

namespace Evnelio
{
    class SunDust : Power
    {
        protected SunDustFX1 m_sunDustFX1;
        protected SoundEffect m_sfxSunDust;
        protected Vector3 m_position;

        /// <summary>
        /// At level 0 there is no critical chance, the multiplier is 1 and the particle rate is 0.
        /// </summary>
        protected int[] CRIT_CHANCES = new int[] { 0, 10, 12, 14, 16, 18 };
        protected float[] DAMAGE_MULTIPLIERS = new float[] { 1, 2f, 2.1f, 2.2f, 2.3f, 2.4f };
        protected int[] PARTICLE_COUNTS = new int[] { 0, 3, 6, 9, 12, 15 };

        protected ParticleEmitter[] m_particleEmitter = new ParticleEmitter[2];
        protected ModelFX[] m_modelFXs = new ModelFX[12];
        protected Vector3 m_fxMovementVector = new Vector3(6, 3, 0);

        public SunDust(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;

            m_sunDustFX1 = new SunDustFX1(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_sunDustFX1.DrawOrder = (int)Global.DrawPriority.PlayerPowerGFX;

            // Both emitters feed the same particle system at the level's rate. At level 0 the rate
            // is 0, so 1/0 gives an infinite time between particles and Update emits none.
            m_particleEmitter[0] = new ParticleEmitter(m_sunDustFX1, PARTICLE_COUNTS[m_level], Vector3.Zero);
            m_particleEmitter[1] = new ParticleEmitter(m_sunDustFX1, PARTICLE_COUNTS[m_level], Vector3.Zero);

            m_sunDustFX1.Initialize();

            InitFXs();
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
            m_sfxSunDust = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_sundust");
        }

        protected void InitFXs()
        {
            m_modelFXs[0] = new LensFlareRedEnd();
            m_modelFXs[1] = new LensFlareDotBlue();
            m_modelFXs[2] = new LensFlareDotOrange();
            m_modelFXs[3] = new LensFlareDotGreen();
            m_modelFXs[4] = new LensFlareDotBlue();
            m_modelFXs[5] = new LensFlareRainbow();
            m_modelFXs[6] = new LensFlareHex();
            m_modelFXs[7] = new LensFlareHaloWhite();
            m_modelFXs[8] = new LensFlareDotOrange();
            m_modelFXs[9] = new LensFlareDotBlue();
            m_modelFXs[10] = new LensFlareHex();
            m_modelFXs[11] = new LensFlareStar();

            for (int i = 0; i < m_modelFXs.Length; i++)
            {
                // Spreads the flares evenly along the movement vector: with 12 effects, index 0
                // gets -6 × (6,3,0), index 6 gets zero and index 11 gets 5 × (6,3,0).
                m_modelFXs[i].MovementVector = (i - m_modelFXs.Length * 0.5f) * m_fxMovementVector;
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            // The particle system is removed from the game components before it is disposed of and
            // its reference cleared.
            Global.ScreenManager.Game.Components.Remove(m_sunDustFX1);
            m_sunDustFX1.Dispose();

            foreach (ModelFX fx in m_modelFXs)
            {
                fx.Destroy();
            }

            m_sunDustFX1 = null;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The sword's midpoint is stored for Launch, which uses it as the sound and flare
            // position.
            m_position = Global.Game.Player.Sword.GetPositionAt(0.5f);

            m_sunDustFX1.Update(gameTime);

            for (int i = 0; i < m_particleEmitter.Length; i++ )
            {
                // The two emitters follow points at 0.4 and 0.8 along the sword.
                m_particleEmitter[i].Update(gameTime, 
                    Global.Game.Player.Sword.GetPositionAt(0.4f * (i + 1)));
            }

            for (int i = 0; i < m_modelFXs.Length; i++)
            {
                m_modelFXs[i].Update();
            }
        }

        public void DrawAdditive(GameTime gameTime)
        {
            // The camera is set on every draw so the particles use the current view and
            // projection.
            m_sunDustFX1.SetCamera(Global.Game.View, Global.Game.Projection);

            for (int i = 0; i < m_modelFXs.Length; i++ )
            {
                m_modelFXs[i].Draw();
            }

            m_sunDustFX1.Draw(gameTime);
        }

        public void Launch(int _damage, int _enemy)
        {
            int val = Global.Game.Random.Next(100);

            // A hit is critical when the value from Random.Next(100) is below chance × refine.
            // Level 2 with refine 1.5 gives 18, so values 0 to 17 are critical.
            if (val < CRIT_CHANCES[m_level] * m_refineMultiplier)
            {
                // Critical damage is rounded: 37 × 2.1 = 77.7 gives 78.
                Global.Game.GetEnemy(_enemy).Damage((int)System.Math.Round((_damage * DAMAGE_MULTIPLIERS[m_level])));
                Global.Game.Play2DSound(m_sfxSunDust, Global.Game.RandomFloat(-0.2f, 0.2f), 
                    new Vector2(m_position.X, m_position.Y));

                for (int i = 0; i < m_modelFXs.Length; i++)
                {
                    // Every flare is restarted and moved to the sword's midpoint from the last
                    // Update.
                    m_modelFXs[i].Start();
                    m_modelFXs[i].Position = m_position;
                }
            }
            else
            {
                Global.Game.GetEnemy(_enemy).Damage(_damage);
            }
        }

        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);
            // Only the emitter rates need updating here, since the crit and damage tables are read
            // by index each time they are used.
            m_particleEmitter[0].SetParticlePerSecond(PARTICLE_COUNTS[m_level]);
            m_particleEmitter[1].SetParticlePerSecond(PARTICLE_COUNTS[m_level]);
        }
    }
}
