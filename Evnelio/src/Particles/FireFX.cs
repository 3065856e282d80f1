/*
 * Configures a fire effect for the ParticleSystem base: up to 128 short-lived particles that rise
 * from the emitter with a slight sideways spread, spin, shrink a little and blend additively.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace Evnelio.Particles
{
    class FireFX : ParticleSystem
    {
        public FireFX(Game game, ContentManager content)
              : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_fire";

            settings.MaxParticles = 128;

            settings.Duration = TimeSpan.FromSeconds(0.4f);

            settings.MinHorizontalVelocity = -0.5f;
            settings.MaxHorizontalVelocity = 0.5f;

            // Vertical velocity is always positive, so the particles rise.
            settings.MinVerticalVelocity = 1.0f;
            settings.MaxVerticalVelocity = 2.0f;

            // Very small increase.  Huge values make it look like the particles are stuck to the emitter.
            settings.EmitterVelocitySensitivity = 0.3f;

            settings.EndVelocity = 1.0f;

            // Rotation amounts
            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            settings.MinStartSize = 2.5f;
            settings.MaxStartSize = 3f;

            settings.MinEndSize = 2.0f;
            settings.MaxEndSize = 2.5f;

            // Additive blending brightens whatever lies behind, so overlapping particles build
            // toward white.
            settings.BlendState = BlendState.Additive;

            // Set the particle colors
            settings.MinColor = new Color(1, 0.2f, 0.2f);
            settings.MaxColor = new Color(1f, 1f, 1f);
        }
    }
}
