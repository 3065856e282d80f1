using System;
using Microsoft.Xna.Framework;

namespace Evnelio.Particles
{
    /// <summary>
    /// Spawns particles into a shared system at a fixed rate, carrying fractional time between
    /// frames so the rate holds at any frame length.
    /// </summary>
    class ParticleEmitter
    {
        protected bool m_enabled = true;

        protected ParticleSystem m_particleSystem;

        protected float m_timeBetweenParticles;

        protected Vector3 m_position = Vector3.Zero;

        protected Vector3 m_previousPosition;

        protected Vector3 m_lastPosition = Vector3.Zero;

        protected float m_timeLeftOver;

        protected bool m_sizeChange;

        protected float m_startSize;

        protected float m_endSize;

        protected float m_sizeSpeed;

        protected float m_sizeLerpValue;

        public bool ParentToEmitter;

        protected Vector3 m_velocity;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            m_particleSystem = particleSystem;
            // Zero particles per second gives an infinite interval, so the update loop never
            // spawns; a negative rate is not guarded.
            m_timeBetweenParticles = 1.0f / particlesPerSecond;
            m_previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");

            // Keeps the position from before this update; the spawn loop overwrites m_position
            // only when it spawns.
            m_lastPosition = m_position;

            // Work out how much time has passed since the previous update.
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A zero or paused frame skips spawning and leaves velocity unchanged, which also
            // avoids dividing by zero.
            if (m_enabled && (elapsedTime > 0))
            {
                // Velocity is the distance moved since the last update per second, e.g. 0.3 units
                // in 0.016 s gives about 18.75 units per second.
                m_velocity = ((newPosition - m_previousPosition) / elapsedTime);
                
                // If we had any time left over that we didn't use during the
                // previous update, add that to the current elapsed time.
                float timeToSpend = m_timeLeftOver + elapsedTime;

                // Counter for looping over the time interval.
                float currentTime = -m_timeLeftOver;

                // Create particles as long as we have a big enough time interval.
                while (timeToSpend > m_timeBetweenParticles)
                {
                    currentTime += m_timeBetweenParticles;
                    timeToSpend -= m_timeBetweenParticles;

                    // Every particle from one update shares the same position and velocity, so a
                    // fast emitter spawns them in a clump.
                    m_position = newPosition;
                    m_particleSystem.AddParticle(m_position, m_velocity);
                }

                // Store any time we didn't use, so it can be part of the next update.
                m_timeLeftOver = timeToSpend;
            }

            // Updated even while disabled, so re-enabling does not produce one huge velocity from
            // a stale position.
            m_previousPosition = newPosition;

            if (m_sizeChange)
            {
                UpdateSize();
            }
        }

        protected void UpdateSize()
        {
            // The lerp value can pass 1 by up to one step before the next call clamps it; Lerp
            // then briefly goes beyond the end size.
            if(m_sizeLerpValue < 1.0f)
                m_sizeLerpValue += Global.Game.DeltaTime * m_sizeSpeed;
            else
                m_sizeLerpValue = 1.0f;
            m_particleSystem.SetSize(MathHelper.Lerp(m_startSize, m_endSize, m_sizeLerpValue));
        }

        /// <summary>
        /// Sets the emitters size, and sets the emitter to remain new size once reached
        /// </summary>
        /// <param name="_start">Start size of the particle</param>
        /// <param name="_end">End size of the particle</param>
        /// <param name="_speed">Speed to get from start to end, recommend use of "duration/enmitters/2 or 3" as value to give smooth values</param>
        public void SetSize(float _start, float _end, float _speed)
        {
            m_sizeChange = true;
            m_startSize = _start;
            m_endSize = _end;
            m_sizeSpeed = _speed;
        }

        /// <summary>
        /// Call Start() to reset and active the size change
        /// </summary>
        public void Start()
        {
            // The size change runs only after SetSize has set m_sizeChange; Start just rewinds the
            // lerp to the start size.
            m_sizeLerpValue = 0.0f;
        }

        /// <summary>
        /// Emits particles immediatly at the emitter position
        /// </summary>
        /// <param name="_amount">Amount of particles to be emited</param>
        public void Emit(int _amount)
        {
            for (int i = 0; i < _amount; i++)
            {
                // Uses the previous position, which after Update equals the latest position passed
                // in.
                m_particleSystem.AddParticle(m_previousPosition, m_velocity);
            }
        }

        public void ResetTimeLeftOver()
        {
            m_timeLeftOver = 0.0f;
        }

        #region getters/setters

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public ParticleSystem ParticleSystem
        {
            get { return m_particleSystem; }
        }

        #endregion end getter/setter region

        /// <summary>
        /// Sets the amount of particle per second emited
        /// </summary>
        /// <param name="_num">Particle count</param>
        public void SetParticlePerSecond(int _num)
        {
            // Zero gives an infinite interval, which stops timed spawning.
            m_timeBetweenParticles = (1.0f / _num);
        }

        /// <summary>
        /// Set the previous position to current position to avoid a lerp effect on the emitter position
        /// </summary>
        public void ResetPreviousPos()
        {
            m_timeLeftOver = 0.0f;
            m_previousPosition = m_position;
        }

    }
}
