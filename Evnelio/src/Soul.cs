/*
 * Moves a trailing particle emitter each frame at a fixed speed toward a point 4.5 units above the
 * player, then reports its carried amount to its syphon on arrival. TrailEmitter and Syphon must
 * be assigned before Update runs, since the constructor leaves them unset.
 */
using Microsoft.Xna.Framework;
using Evnelio.Particles;

namespace Evnelio
{
    class Soul
    {
        protected const int SPEED = 10;
        public Vector3 Position;
        protected Vector3 m_targetPosition;
        protected Vector3 m_positionAdd = new Vector3(0, 4.5f, 0);
        public ParticleEmitter TrailEmitter;
        public SoulSyphon Syphon;

        public int Amount;

        public Soul()
        {

        }

        public void Update(GameTime _gameTime)
        {
            if (TrailEmitter.Enabled)
            {
                m_targetPosition = Global.Game.Player.Position3d + m_positionAdd;
                Position += Vector3.Normalize(m_targetPosition - Position) * SPEED * Global.Game.DeltaTime;
                TrailEmitter.Update(_gameTime, Position);
                // Arrival is within 1 unit; the trail is disabled before reporting, so the soul
                // stops moving until relaunched.
                if (Vector3.DistanceSquared(m_targetPosition, Position) < 1)
                {
                    TrailEmitter.Enabled = false;
                    Syphon.SoulArrived(Amount);
                }
            }
        }

        public void Launch(Vector3 _position, int _amount)
        {
            Amount = _amount;
            Position = _position;
            TrailEmitter.Enabled = true;
        }
    }
}
