/*
 * Runs the time spell power. While its level is above 0, it leaves a trail of copies of the
 * player's sword and, when Launch receives the enemies hit, starts one TimeSpellImage per enemy.
 * Swords and images come from fixed ring buffers of 20 and 10 that are reused in order. Update
 * ticks both and, once every image reports done after a launch, calls the player's
 * DashTimeSpellEnd. SetLevel and NewDamage push the level's hit limit and the damage into the
 * pooled images.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Evnelio
{
    class TimeSpell : Power
    {
        protected const int DEF_TIME_DAMAGE = 3;
        /// <summary>
        /// Tables are indexed by level, 0 to 5; level 0 gives zero hits and hides the swords.
        /// </summary>
        protected int[] MAX_HITS = { 0, 3, 4, 5, 6, 7 };
        protected float[] AMBIENT_TIMES = { 0, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f };
        protected Vector2 m_position;
        protected Vector3 m_position3d;
        protected int m_damage = DEF_TIME_DAMAGE;

        protected TimeSword[] m_timeSwords = new TimeSword[20];
        protected int m_currentTimeSword = 0;
        protected float m_swordSpawnTime = 0.05f;
        protected float m_swordSpawnTimer = 0;

        protected TimeSpellImage[] m_timeImages = new TimeSpellImage[10];
        protected int m_currentTimeImage = 0;

        protected bool m_started;
        /// <summary>
        /// Starts at DEF_TIME_DAMAGE, but the constructor replaces it with the rounded table value;
        /// for example, level 2 with refine 1.5 gives 4 × 1.5 = 6.
        /// </summary>
        protected int m_maxHits = DEF_TIME_DAMAGE;

        protected SoundEffect m_sfxTimebend;

        public TimeSpell(int _level, float _refine)
        {
            m_level = _level;
            m_refineMultiplier = _refine;
            m_maxHits = (int)Math.Round(MAX_HITS[m_level] * m_refineMultiplier);
            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                m_timeSwords[i] = new TimeSword();
                if (m_level == 0)
                {
                    m_timeSwords[i].Visible = false;
                }
                else
                {
                    m_timeSwords[i].Visible = true;
                    m_timeSwords[i].AmbientTime = AMBIENT_TIMES[m_level];
                }
            }

            for (int i = 0; i < m_timeImages.Length; i++)
            {
                m_timeImages[i] = new TimeSpellImage(m_damage, m_maxHits);
            }
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
            m_sfxTimebend = Global.ScreenManager.Game.Content.Load<SoundEffect>(@"Audio/Sounds/sfx_timebend");
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void Update(GameTime gameTime)
        {
            // The point the sword reports for 0.5 becomes the spell's position, which is used for
            // new trail swords and for the launch sound.
            m_position3d = Global.Game.Player.Sword.GetPositionAt(0.5f);
            m_position.X = m_position3d.X;
            m_position.Y = m_position3d.Y;
            if (m_level != 0)
            {
                UpdateSwordTrail(gameTime);
                bool timeImagesAreDone = true;
                for (int i = 0; i < m_timeImages.Length; i++)
                {
                    m_timeImages[i].Update();
                    if (!m_timeImages[i].IsDone())
                    {
                        timeImagesAreDone = false;
                    }
                }
                // Launch sets m_started and this check clears it, so DashTimeSpellEnd runs once
                // per launch, on the first update where every image is done.
                if (m_started)
                {
                    if (timeImagesAreDone)
                    {
                        m_started = false;
                        Global.Game.Player.DashTimeSpellEnd();
                    }
                }
            }
        }

        public void UpdateSwordTrail(GameTime gameTime)
        {
            // Uses Global.Game.DeltaTime rather than gameTime. The timer resets to 0 instead of
            // subtracting, so leftover time is dropped and spawns come on whole frames at least
            // 0.05 s apart; a slot is reused after 20 spawns.
            m_swordSpawnTimer += Global.Game.DeltaTime;
            if (m_swordSpawnTimer >= m_swordSpawnTime)
            {
                m_swordSpawnTimer = 0;
                m_timeSwords[m_currentTimeSword].Start();
                m_timeSwords[m_currentTimeSword].Position = m_position3d;
                m_timeSwords[m_currentTimeSword].RotationQuaternion = Global.Game.Player.Sword.ProcessedRotation;
                m_currentTimeSword++;
                if (m_currentTimeSword >= m_timeSwords.Length)
                {
                    m_currentTimeSword = 0;
                }
            }
            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                m_timeSwords[i].Update();
            }
        }

        public void DrawAdditive(GameTime gameTime)
        {
            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                m_timeSwords[i].Draw();
            }
            for (int i = 0; i < m_timeImages.Length; i++)
            {
                m_timeImages[i].DrawAdditive(gameTime);
            }
        }

        /// <summary>
        /// Setting Damage only stores the value; NewDamage also passes it to every pooled image.
        /// </summary>
        public int Damage { get { return m_damage; } set { m_damage = value; } }

        public int DefDamage { get { return DEF_TIME_DAMAGE; } }

        /// <summary>
        /// Zero entries are skipped, and each other entry is reduced by one before Start, so {0, 4,
        /// 0, 7} starts two images with 3 and 6. More than 10 hits in one launch wrap around and
        /// restart earlier images from the same launch. m_started is set and the sound plays even
        /// when every entry is zero.
        /// </summary>
        public void Launch(int[] _enemiesHit)
        {
            for (int i = 0; i < _enemiesHit.Length; i++)
            {
                if (_enemiesHit[i] != 0)
                {
                    m_timeImages[m_currentTimeImage].Start(_enemiesHit[i]-1);
                    m_currentTimeImage++;
                    if (m_currentTimeImage >= m_timeImages.Length)
                    {
                        m_currentTimeImage = 0;
                    }
                }
            }
            m_started = true;
            // The sound call gets a random value between -0.2 and 0.2 and the current position.
            Global.Game.Play2DSound(m_sfxTimebend, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
        }

        public void NewDamage(int _damage)
        {
            m_damage = _damage;
            for (int i = 0; i < m_timeImages.Length; i++)
            {
                m_timeImages[i].Damage = _damage;
            }
        }

        /// <summary>
        /// Clears the ring indices, spawn timer and started flag, so Update will not call
        /// DashTimeSpellEnd for a launch already running. Level 0 hides the swords and leaves their
        /// AmbientTime as it was.
        /// </summary>
        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);
            m_currentTimeImage = 0;
            m_currentTimeSword = 0;
            m_swordSpawnTimer = 0;
            m_started = false;
            m_maxHits = (int)Math.Round(MAX_HITS[m_level] * m_refineMultiplier);
            for (int i = 0; i < m_timeSwords.Length; i++)
            {
                if (m_level == 0)
                {
                    m_timeSwords[i].Visible = false;
                }
                else
                {
                    m_timeSwords[i].Visible = true;
                    m_timeSwords[i].AmbientTime = AMBIENT_TIMES[m_level];
                }
            }

            // Every pooled image receives the current damage and the recomputed hit limit.
            for (int i = 0; i < m_timeImages.Length; i++)
            {
                m_timeImages[i].Damage = m_damage;
                m_timeImages[i].MaxHits = m_maxHits;
            }
        }
    }
}
