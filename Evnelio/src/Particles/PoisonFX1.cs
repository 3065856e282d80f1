/*
 * Configures a particle system for poison puffs; InitializeSettings overrides the ParticleSystem
 * hook and only assigns values to the settings object it is given.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Evnelio.Particles
{
    /// <summary>
    /// Small additive poison puffs that fall under gravity and ignore emitter motion, about one
    /// second each, and keep their size.
    /// </summary>
    class PoisonFX1 : ParticleSystem
    {
        public PoisonFX1(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_poison1";

            // At most 20 puffs can be alive at once.
            settings.MaxParticles = 20;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 0.2f;

            // The range is symmetric, so puffs drift equally to either side of the emitter.
            settings.MinHorizontalVelocity = -1.5f;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.Gravity = new Vector3(0, -5, 0);

            settings.EmitterVelocitySensitivity = 0f;

            // An EndVelocity of 0 lets the starting drift die out over each puff's life, leaving
            // gravity to pull it down.
            settings.EndVelocity = 0f;

            // The small range gives each puff only a slow spin.
            settings.MinRotateSpeed = -0.05f;
            settings.MaxRotateSpeed = 0.05f;

            settings.MinStartSize = 0.7f;
            settings.MaxStartSize = 0.9f;

            settings.MinEndSize = 0.7f;
            settings.MaxEndSize = 0.9f;

            settings.BlendState = BlendState.Additive;
        }
    }
}
