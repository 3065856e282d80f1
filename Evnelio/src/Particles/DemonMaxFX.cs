#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Evnelio.Particles
{
    /// <summary>
    /// Particle system showing a burst of dark particles. This derives from
    /// ParticleSystem, which takes care of all the basic storage and rendering
    /// issues, so this subclass only has to worry about configuring the
    /// particle settings.
    /// </summary>
    class DemonMaxFX : ParticleSystem
    {
        #region Methods

        public DemonMaxFX(Game game, ContentManager content)
            : base(game, content)
        {
            
        }


        /// <summary>
        /// Sets up the particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_Darkness2";

            // At most 20 particles can be alive at once, and new ones are dropped once that limit
            // is reached.
            settings.MaxParticles = 20;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = .2f;
            settings.MinHorizontalVelocity = -3;
            settings.MaxHorizontalVelocity = 3;

            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 5;
            // Zero sensitivity means the particles do not inherit the emitter's motion.
            settings.EmitterVelocitySensitivity = 0;

            settings.EndVelocity = .3f;
            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            settings.MinStartSize = .8f;
            settings.MaxStartSize = 1f;

            settings.MinEndSize = .8f;
            settings.MaxEndSize = 1f;

            // Use non-premultiplied blend.
            settings.BlendState = BlendState.NonPremultiplied;
        }

        #endregion
    }
}
