/*
 * Configures a short, bright burst effect: at most 10 particles that live about 0.3 s, scatter
 * with random velocities, spin quickly and grow from roughly 0.8–1 to 1.5–1.8 in size, blended
 * additively. The values are written into the settings object that the ParticleSystem base passes
 * to InitializeSettings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class ManticoreExplosionFX : ParticleSystem
    {
        public ManticoreExplosionFX(Game game, ContentManager content)
            : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particleManticore";

            settings.MaxParticles = 10;

            settings.Duration = TimeSpan.FromSeconds(.3f);
            settings.DurationRandomness = .1f;

            // The ranges run from -5 to 6 on both axes, so the average start velocity leans +0.5
            // on each.
            settings.MinHorizontalVelocity = -5;
            settings.MaxHorizontalVelocity = 6;
            settings.MinVerticalVelocity = -5;
            settings.MaxVerticalVelocity = 6;

            settings.EmitterVelocitySensitivity = 0;
            settings.EndVelocity = .4f;

            settings.MinRotateSpeed = -15;
            settings.MaxRotateSpeed = 15;

            settings.MinStartSize = .8f;
            settings.MaxStartSize = 1;

            settings.MinEndSize = 1.5f;
            settings.MaxEndSize = 1.8f;

            settings.BlendState = BlendState.Additive;
            // Each particle's tint falls between light grey and full white.
            settings.MinColor = new Color(0.8f, 0.8f, 0.8f);
            settings.MaxColor = new Color(1f, 1f, 1f);
        }
    }
}
