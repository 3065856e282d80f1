/*
 * Configures a soul-siphon effect: up to 200 particles with an equal random spread on both axes,
 * lifetimes of about one second, fast spin, a small constant size and additive blending in white
 * to light grey.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace Evnelio.Particles
{
    class SyphonFX : ParticleSystem
    {
        public SyphonFX(Game game, ContentManager content)
              : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_soulSiphon";

            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 0.2f;
            settings.MinHorizontalVelocity = -0.8f;
            settings.MaxHorizontalVelocity = 0.8f;

            // Horizontal and vertical ranges are both ±0.8, so particles drift out evenly in every
            // direction instead of rising.
            settings.MinVerticalVelocity = -0.8f;
            settings.MaxVerticalVelocity = 0.8f;

            // Very small increase.  Huge values make it look like the particles are stuck to the emitter.
            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.0f;

            // Rotation amounts
            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            // The start and end sizes match, so particles keep their size over their life.
            settings.MinStartSize = 0.3f;
            settings.MaxStartSize = 0.4f;

            settings.MinEndSize = 0.3f;
            settings.MaxEndSize = 0.4f;

            settings.BlendState = BlendState.Additive;

            // Set the particle colors
            settings.MinColor = new Color(1f, 1f, 1f);
            settings.MaxColor = new Color(0.8f, 0.8f, 0.8f);
        }
    }
}
