/*
 * Moves a healing orb from a launch point toward a spot just above the player, speeding up until
 * it reaches full speed, and heals the player by the stored amount once it arrives.
 * TrailEmitter.Enabled doubles as the in-flight flag: Launch sets it, Update moves the orb only
 * while it is set, and arrival clears it. Draw renders the particle effect every frame, and
 * Destroy disposes it.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Evnelio.Particles;
#endregion

namespace Evnelio
{
    class HealthPickup
    {
        #region Fields

        /// <summary>
        /// SPEED is the top speed. ACCELERATION is added per unit of DeltaTime, so an orb starting
        /// from rest reaches top speed once the DeltaTime it has accumulated totals 1.
        /// </summary>
        protected const int SPEED = 9,
                            ACCELERATION = 9;
        public Vector3 Position;
        /// <summary>
        /// Added to the player's position so the orb aims 2.5 units above it, not at its feet.
        /// </summary>
        protected Vector3 m_positionAdd = new Vector3(0.0f, 2.5f, 0.0f);
        protected float m_speed;
        protected Vector3 m_targetPosition;
        protected HealthPickupFX m_healthFX;
        public ParticleEmitter TrailEmitter;
        public int Amount;

        #endregion
        #region Methods

        public HealthPickup()
        {
            m_healthFX = new HealthPickupFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_healthFX.Initialize();

            TrailEmitter = new ParticleEmitter(m_healthFX, 10f, Vector3.Zero);
            TrailEmitter.Enabled = false;
        }

        public void Destroy()
        {
            m_healthFX.Dispose();
        }
        public void Update(GameTime _gameTime)
        {
            m_healthFX.Update(_gameTime);

            if (TrailEmitter.Enabled)
            {
                // Speed ramps by ACCELERATION·DeltaTime each frame and is then clamped to exactly
                // SPEED. The arrival test below requires m_speed >= SPEED.
                if (m_speed < SPEED)
                {
                    m_speed += ACCELERATION * Global.Game.DeltaTime;
                }
                else
                {
                    m_speed = SPEED;
                }

                // The target is recomputed every frame, so the orb follows a player who keeps
                // moving.
                m_targetPosition = Global.Game.Player.Position3d + m_positionAdd;

                Position += Vector3.Normalize(m_targetPosition - Position) * m_speed * Global.Game.DeltaTime;
                TrailEmitter.Update(_gameTime, Position);

                // Arrival means being within 1 unit (squared distance below 1) and at full speed.
                // An orb launched right next to the player keeps flying until it has finished
                // accelerating.
                if (Vector3.DistanceSquared(m_targetPosition, Position) < 1 && m_speed >= SPEED)
                {
                    TrailEmitter.Enabled = false;
                    Global.Game.Player.Heal(Amount);
                }
            }
        }

        public void Draw(GameTime _gameTime)
        {
            m_healthFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_healthFX.Draw(_gameTime);
        }

        public void Launch(Vector3 _position, int _amount)
        {
            // Calls made while an orb is already in flight are ignored, so they cannot change its
            // amount or restart it.
            if (TrailEmitter.Enabled != true)
            {
                Amount = _amount;

                Position = _position;
                TrailEmitter.Enabled = true;
                // Each flight starts from rest.
                m_speed = 0;
            }
        }
        #endregion
    }
}
