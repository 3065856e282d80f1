/*
 * Sets up a particle system that draws a darkness texture with non-premultiplied alpha blending:
 * at most 75 particles, each lasting about 0.7 seconds with some random variation.
 */
namespace Evnelio.Particles {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    class DemonFX1 : ParticleSystem
    {
        public DemonFX1(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_Darkness1";

            settings.MaxParticles = 75;

            settings.Duration = TimeSpan.FromSeconds(.7f);

            settings.DurationRandomness = 0.2f;

            // Horizontal and vertical velocity ranges are both -0.8 to 0.8, so starting speeds
            // spread evenly on both sides of each axis.
            settings.MinHorizontalVelocity = -0.8f;
            settings.MaxHorizontalVelocity = 0.8f;

            settings.MinVerticalVelocity = -.8f;
            settings.MaxVerticalVelocity = .8f;

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0;

            // Rotation speeds from -6 to 6 let particles spin in either direction.
            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            settings.MinStartSize = 0.8f;
            settings.MaxStartSize = 0.5f;

            settings.MinEndSize = 0.8f;
            settings.MaxEndSize = 0.5f;

            settings.BlendState = BlendState.NonPremultiplied;
        }
    }
}
