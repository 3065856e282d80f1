/*
 * Flies a particle-trailed counter from a launch point to a fixed slot. The slot depends on the
 * current level and on how many life levers are already active. Launch places the counter, enables
 * its trail and picks the target. Update, called each frame, accelerates the counter toward that
 * target, and Draw renders the counter effect with the game camera. The active lever count on the
 * global game is shared state: each launch in a known level takes the next slot and advances it.
 */
using Microsoft.Xna.Framework;
using Evnelio.Particles;

namespace Evnelio
{
    class LifeContainerCounter
    {
        protected const int SPEED = 6;
        protected const int ACCELERATION = 1;
        public Vector3 Position;
        protected LifeLeverCounterFX m_counterFX;
        public ParticleEmitter TrailEmitter;
        protected float m_speed;
        protected Vector3 m_targetPosition;
        protected bool m_atTarget;
        protected Vector3 m_positionAdd = new Vector3(0, 1, 0);

        public LifeContainerCounter()
        {
            m_counterFX = new LifeLeverCounterFX(Global.Game.ScreenManager.Game, Global.Game.content);
            m_counterFX.Initialize();
            // The trail stays off until Launch; Update skips all movement while it is disabled,
            // and Launch only acts while it is.
            TrailEmitter = new ParticleEmitter(m_counterFX, 35, Vector3.Zero);
            TrailEmitter.Enabled = false;
        }

        public void Destroy()
        {
            m_counterFX.Dispose();
        }

        public void Update(GameTime _gameTime)
        {
            m_counterFX.Update(_gameTime);
            if (TrailEmitter.Enabled)
            {
                // Speed grows by DeltaTime each frame and caps at SPEED, so full speed is reached
                // once 6 of accumulated DeltaTime have passed.
                if (m_speed < SPEED)
                {
                    m_speed += ACCELERATION * Global.Game.DeltaTime;
                }
                else
                {
                    m_speed = SPEED;
                }

                TrailEmitter.Update(_gameTime, Position);

                // 0.02 is a squared distance, about 0.14 units; inside it the counter counts as
                // arrived and its trail drops to 6 particles per second.
                if (Vector3.DistanceSquared(m_targetPosition, Position) > 0.02f)
                {
                    Position += Vector3.Normalize(m_targetPosition - Position) * (m_speed * Global.Game.DeltaTime);
                    // 2025 is 45 squared: a counter more than 45 units from the player jumps
                    // straight to its slot.
                    if ((Global.Game.Player.Position3d - Position).LengthSquared() > 2025f)
                    {
                        Position = m_targetPosition;
                    }
                }
                else
                {
                    if (!m_atTarget)
                    {
                        TrailEmitter.SetParticlePerSecond(6);
                    }
                }
            }
        }

        public void Draw(GameTime _gameTime)
        {
            m_counterFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_counterFX.Draw(_gameTime);
        }

        public void Launch(Vector3 _position)
        {
            if (!TrailEmitter.Enabled)
            {
                // Starts 4 units along Z from the launch point and from rest.
                Position = _position + new Vector3(0, 0, 4);
                TrailEmitter.Enabled = true;
                m_speed = 0;

                // For any other level the target stays as it was and the active lever count does
                // not advance.
                if (Global.Game.gameLevel == GameplayScreen.GameLevel.NECRO)
                {
                    // Slots run along X two units apart: with two levers already active the target
                    // X is -4 + 4 = 0.
                    m_targetPosition = new Vector3(-4, 31, 4.7f) + new Vector3(2, 0, 0) * Global.Game.NumLifeLeversActive;
                    Global.Game.NumLifeLeversActive += 1;
                }
                else if (Global.Game.gameLevel == GameplayScreen.GameLevel.CASTLE)
                {
                    m_targetPosition = new Vector3(-8, 114, 4.5f) + new Vector3(0, 2, 0) * Global.Game.NumLifeLeversActive;
                    Global.Game.NumLifeLeversActive += 1;
                }
                else if (Global.Game.gameLevel == GameplayScreen.GameLevel.MINE)
                {
                    // Mine slots are fixed: the first sits at Y -110 and later ones step up by 2
                    // to -104, which a fourth or later launch shares.
                    if (Global.Game.NumLifeLeversActive == 0)
                    {
                        m_targetPosition = new Vector3(-186, -110, 4.7f);
                    }
                    else if (Global.Game.NumLifeLeversActive == 1)
                    {
                        m_targetPosition = new Vector3(-186, -108, 5);
                    }
                    else if (Global.Game.NumLifeLeversActive == 2)
                    {
                        m_targetPosition = new Vector3(-186, -106, 5);
                    }
                    else
                    {
                        m_targetPosition = new Vector3(-186, -104, 5);
                    }
                    Global.Game.NumLifeLeversActive += 1;
                }
            }
        }
    }
}
