/*
 * Nuke power with a cooldown: Update advances both effect objects and counts m_nukeTimer up toward
 * m_nukeTime, and Launch fires only when the level is non-zero and that time has been reached. A
 * launch resets the timer, starts the blast effect at the sword, damages each enemy reported
 * within range 10 by the level's table entry and plays the cast sound at the blast position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Evnelio
{
    /// <summary>
    /// Nuke power
    /// </summary>
    class Nuke : Power
    {
        protected NukeFX m_nukeFX;
        protected NukeDustFX m_dustFX;
        /// <summary>
        /// Damage per hit, indexed directly by m_level, so levels run 0–5; Launch returns early for
        /// level 0, and a level above 5 would throw when indexed.
        /// </summary>
        protected int[] NUKE_DAMAGE = { 0, 30, 37, 45, 55, 70 };
        protected float m_nukeTimer;
        /// <summary>
        /// Cooldown length in Global.Game.DeltaTime units; m_nukeTimer starts at 0, so a new Nuke
        /// cannot fire until Update has counted this much time.
        /// </summary>
        protected float m_nukeTime = 60f;
        protected Vector3 m_nukePosAdd = new Vector3(0, -2, 0);

        // Sound
        protected SoundEffect m_sfxNukeCast;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_level"></param>
        public Nuke(int _level)
        {
            m_level = _level;
            m_nukeFX = new NukeFX();
            m_dustFX = new NukeDustFX();
        }

        /// <summary>
        /// Load sounds
        /// </summary>
        protected override void LoadSounds()
        {
            base.LoadSounds();
            // The base Power constructor calls this override before Nuke's constructor body runs,
            // so the sound is loaded while m_level is still 0.
            m_sfxNukeCast = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_nuke");
        }

        /// <summary>
        /// Late initialization, after level is loaded and game is in transition into gameplay
        /// </summary>
        protected override void LateInit()
        {
            base.LateInit();
        }

        /// <summary>
        /// Destroy cuz xna bullshit...
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            m_nukeFX.Destroy();
            m_dustFX.Destroy();
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            m_nukeFX.Update();
            m_dustFX.Update();

            // Counting stops once the timer passes m_nukeTime, so it stays just above the
            // threshold instead of growing without bound while the nuke is ready.
            if (m_nukeTimer <= m_nukeTime)
            {
                m_nukeTimer += Global.Game.DeltaTime;
            }
        }

        /// <summary>
        /// Draw
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            
        }

        /// <summary>
        /// Draw additive
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void DrawAdditive(GameTime gameTime)
        {
            m_nukeFX.Draw();
        }

        /// <summary>
        /// Launch a nuke!
        /// </summary>
        public void Launch()
        {
            if (m_level != 0)
            {
                if (m_nukeTimer >= m_nukeTime)
                {
                    m_nukeTimer = 0;
                    Vector3 pos = Global.Game.Player.Sword.GetPositionAt(0.5f);
                    m_nukeFX.Position = pos;
                    m_nukeFX.Start();

                    // Damage
                    int[] hitEnemies;
                    hitEnemies = Global.Game.GetEnemyIDsInRange(new Vector2(pos.X, pos.Y), 10, false);
                    for (int i = 0; i < hitEnemies.Length; i++)
                    {
                        // Each returned ID is decremented before the lookup, so the IDs from
                        // GetEnemyIDsInRange and GetEnemy's indices differ by one.
                        Global.Game.GetEnemy(hitEnemies[i]-1).Damage(NUKE_DAMAGE[m_level]);
                    }    

                    Global.Game.Play2DSound(m_sfxNukeCast, Global.Game.RandomFloat(-0.2f, 0.2f), new Vector2(pos.X, pos.Y));
                }
            }
        }

        /// <summary>
        /// Set level
        /// </summary>
        /// <param name="_level"></param>
        /// <param name="_refine"></param>
        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);
            // Changing level restarts the full cooldown, even when the nuke was already ready.
            m_nukeTimer = 0;
        }
    }
}
