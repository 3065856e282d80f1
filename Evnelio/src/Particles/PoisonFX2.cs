/*
 * Configures a particle system for a poison effect: up to 20 additively blended particles living
 * about one second. They drift sideways at up to 1.5 in either direction, are pulled down by a
 * gravity of 5, and ignore emitter motion. Start and end sizes both fall in 0.7 to 0.9, and
 * rotation stays slow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Evnelio.Particles
{
    class PoisonFX2 : ParticleSystem
    {
        public PoisonFX2(Game game, ContentManager content) : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_poison2";
            settings.MaxParticles = 20;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 0.2f;


            settings.MinHorizontalVelocity = -1.5f;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.Gravity = new Vector3(0,-5,0);

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.0f;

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
