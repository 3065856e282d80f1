/*
 * Configures a poison effect: up to 20 particles that live about one second, spread sideways and
 * are pulled down by gravity, keeping a near-constant size under additive blending.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace Evnelio.Particles
{
    class PoisonFX3 : ParticleSystem
    {
        public PoisonFX3(Game game, ContentManager content)
              : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_poison3";

            settings.MaxParticles = 20;

            settings.Duration = TimeSpan.FromSeconds(1);
            // A randomness of 0.2 lets lifetimes vary around the one-second base.
            settings.DurationRandomness = 0.2f;
            settings.MinHorizontalVelocity = -1.5f;
            settings.MaxHorizontalVelocity = 1.5f;
            // A gravity of -5 on Y pulls the particles downward over their life.
            settings.Gravity = new Vector3(0.0f, -5.0f, 0.0f);

            // Very small increase.  Huge values make it look like the particles are stuck to the emitter.
            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.0f;

            // Rotation amounts
            settings.MinRotateSpeed = -0.05f;
            settings.MaxRotateSpeed = 0.05f;

            // The start and end size ranges match, so particles keep their size.
            settings.MinStartSize = 0.7f;
            settings.MaxStartSize = 0.9f;

            settings.MinEndSize = 0.7f;
            settings.MaxEndSize = 0.9f;

            settings.BlendState = BlendState.Additive;
        }
    }
}
