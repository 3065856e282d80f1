/*
 * Tunes a particle system for a short flame plume. Particles rise at 4 to 5 units with slight
 * sideways sway and live 0.4 seconds. They shrink a little and blend additively, tinted between
 * red and white.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class FireTopFX : ParticleSystem
    {
        public FireTopFX(Game game, ContentManager content)
            : base(game, content)
        {

        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_fire";

            settings.MaxParticles = 60;

            settings.Duration = TimeSpan.FromSeconds(.4f);

            settings.MinHorizontalVelocity = -.5f;
            settings.MaxHorizontalVelocity = .5f;

            // The strong upward range against the narrow ±.5 horizontal range keeps the plume tall
            // and thin.
            settings.MinVerticalVelocity = 4f;
            settings.MaxVerticalVelocity = 5f;

            // Set velocity sensitivity.
            settings.EmitterVelocitySensitivity = .3f;
            settings.EndVelocity = 1f;

            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            settings.MinStartSize = 2.5f;
            settings.MaxStartSize = 3f;

            settings.MinEndSize = 2f;
            settings.MaxEndSize = 2.5f;



            // Use additive blending.
            settings.BlendState = BlendState.Additive;

            // Each particle gets a tint between a red-leaning colour and white, so the flames
            // range from orange-red to bright.
            settings.MinColor = new Color(1.0f, .2f, .2f);
            settings.MaxColor = new Color(1.0f, 1.0f, 1.0f);
        }
    }
}
