/*
 * Runs a spell that follows the player and fires pooled ghost swords at nearby enemies while it is
 * held. Update copies the player's position, advances all five swords and counts the launch timer
 * up to just past 0.25 seconds. Holding spends that timer, picks a random enemy inside the level's
 * radius and starts the sword in the current pool slot, moving round-robin through the pool.
 * SetLevel replaces every sword with a new one carrying the level's damage.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Evnelio
{
    class GhostSwordSpell : Power
    {
        /// <summary>
        /// Indexed by m_level, so levels 0 to 5 are valid; level 0 gives 0 damage.
        /// </summary>
        protected int[] SWORD_DAMAGE = new int[] { 0, 1, 2, 3, 4, 5 };
        /// <summary>
        /// Search radius per level around the player, used by Holding.
        /// </summary>
        protected int[] ATTACK_RADIUS = new int[] { 0, 6, 7, 8, 9, 10 };

        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Vector2 m_addVector = new Vector2(0, 2);

        protected float m_launchTimer;
        protected float m_launchTime = 0.25f; //The time between ghostsword launches

        protected int m_ghostIndex;

        protected int m_notWanted;

        protected GhostSword[] m_ghostSwords = new GhostSword[5];
        protected SoundEffect m_sfxGhost;

        public GhostSwordSpell(int _level)
        {
            m_level = _level;
            // Also fills m_ghostSwords; Update and DrawAdditive would hit null slots without it.
            SetLevel(m_level, m_refineMultiplier);
        }

        protected override void LoadSounds()
        {
            base.LoadSounds();
            m_sfxGhost = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_ghost");
        }

        public override void Destroy()
        {
        }

        public override void Update(GameTime gameTime)
        {
            m_lastPosition = m_position;

            m_position3d = Global.Game.Player.Position3d;
            m_position = Global.Game.Player.Position;

            for (int i = 0; i < m_ghostSwords.Length; i++)
            {
                m_ghostSwords[i].Update(gameTime);
            }

            // The timer stops counting once past m_launchTime, so the first Holding after a pause
            // fires at once.
            if (m_launchTimer <= m_launchTime)
            {
                m_launchTimer += Global.Game.DeltaTime;
            }

            base.Update(gameTime);
        }

        public void DrawAdditive(GameTime gameTime)
        {
            RasterizerState rasterizerState = Global.Game.ScreenManager.GraphicsDevice.RasterizerState;
            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            for (int i = 0; i < m_ghostSwords.Length; i++)
            {
                m_ghostSwords[i].DrawAdditive(gameTime);
            }

            Global.Game.ScreenManager.GraphicsDevice.RasterizerState = rasterizerState;
        }

        public void Holding()
        {
            if (m_launchTimer >= m_launchTime)
            {
                // Reset before the enemy search, so an empty search also waits a full interval.
                m_launchTimer = 0;

                int[] enemyIDs = Global.Game.GetEnemyIDsInRange(m_position + m_addVector, ATTACK_RADIUS[m_level], true);
                if (enemyIDs.Length != 0)
                {
                    // If this slot's sword is still running, the launch is skipped and the slot
                    // index is kept.
                    if (!m_ghostSwords[m_ghostIndex].Started())
                    {
                        int rand = Global.Game.Random.Next(enemyIDs.Length);
                        // IDs from the range query are one higher than GetEnemy's index, e.g. ID 3
                        // is GetEnemy(2).
                        m_ghostSwords[m_ghostIndex].Start(Global.Game.GetEnemy(enemyIDs[rand] - 1).Polygon.Center3d, ref m_notWanted, enemyIDs[rand] - 1);
                        m_ghostIndex += 1;

                        // Wraps after the fifth slot: 4 becomes 5, then 0.
                        if (m_ghostIndex >= m_ghostSwords.Length)
                            m_ghostIndex = 0;

                        Global.Game.Play2DSound(m_sfxGhost, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);

                    }
                }
            }
        }

        public override void SetLevel(int _level, float _refine)
        {
            base.SetLevel(_level, _refine);
            int damage = SWORD_DAMAGE[m_level];

            for (int j = 0; j < m_ghostSwords.Length; j++)
            {
                m_ghostSwords[j] = new GhostSword();
                m_ghostSwords[j].Damage = damage;
            }
        }
    }
    
}
