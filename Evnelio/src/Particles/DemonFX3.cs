/*
 * Tunes a particle system for a dark smoke puff. Each particle lasts about a second, drifts at up
 * to 3 units in any direction and spins freely. Its size stays in the same band from start to end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Evnelio.Particles
{
    class DemonFX3 : ParticleSystem
    {
        public DemonFX3(Game game, ContentManager content)
            : base(game, content)
        {

        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_Darkness2";

            settings.MaxParticles = 75;

            settings.Duration = TimeSpan.FromSeconds(1);

            // Lets each particle's lifetime vary around the one-second base.
            settings.DurationRandomness = .2f;

            settings.MinHorizontalVelocity = -3;
            settings.MaxHorizontalVelocity = 3;

            settings.MinVerticalVelocity = -3;
            settings.MaxVerticalVelocity = 3;

            // Set velocity sensitivity.
            settings.EmitterVelocitySensitivity = .0f;
            settings.EndVelocity = .3f;

            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            settings.MinStartSize = .8f;
            settings.MaxStartSize = 1f;

            // The end range matches the start range, so particles neither grow nor shrink on
            // average.
            settings.MinEndSize = .8f;
            settings.MaxEndSize =1f;

            // Non-premultiplied alpha blending lets the dark texture darken the scene, which
            // additive blending cannot do because it only adds light.
            settings.BlendState = BlendState.NonPremultiplied;
            
        }
    }
}
