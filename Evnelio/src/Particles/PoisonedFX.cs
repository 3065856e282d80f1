/*
 * Sets up the poison particle effect: up to 50 particles lasting about a second that drift
 * sideways and fall under gravity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class PoisonedFX : ParticleSystem
    {
        public PoisonedFX(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_poison3";

            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(1.0);

            settings.DurationRandomness = 0.2f;

            // Horizontal speed ranges much wider than vertical (±3.5 against ±0.5), so the spread
            // is mostly sideways.
            settings.MinHorizontalVelocity = -3.5f;
            settings.MaxHorizontalVelocity = 3.5f;

            settings.MinVerticalVelocity = -0.5f;
            settings.MaxVerticalVelocity = 0.5f;

            // Set gravity which will affect all particles
            settings.Gravity = new Vector3(0, -5, 0);

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.0f;

            settings.MinRotateSpeed = -0.2f;
            settings.MaxRotateSpeed = 0.2f;


            // Chained assignments give start and end sizes the same range, 0.8 to 1, so particles
            // keep about the same size.
            settings.MinStartSize =
            settings.MinEndSize = 0.8f;

            settings.MaxStartSize =
            settings.MaxEndSize = 1;

            // Additive blending brightens whatever lies behind the particles.
            settings.BlendState = BlendState.Additive;

        }
    }
}
