/*
 * Configures a sparkle effect for sun dust: up to 50 additive particles lasting about 0.7 s, each
 * given a velocity within ±2 on both axes and a slight spin. The start sizes lie around 0.8–1.2
 * and the end sizes around 0.4–0.5, so the particles shrink over their lifetime. The values are
 * written into the settings object that the ParticleSystem base passes to InitializeSettings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class SunDustFX1 : ParticleSystem
    {
        public SunDustFX1(Game game, ContentManager content)
            : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_lensFlareSparkle";

            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(.7f);
            settings.DurationRandomness = .2f;

            // The ranges are symmetric, so the dust has no net drift in any direction.
            settings.MinHorizontalVelocity = -2;
            settings.MaxHorizontalVelocity = 2;
            settings.MinVerticalVelocity = -2;
            settings.MaxVerticalVelocity = 2;

            settings.EmitterVelocitySensitivity = 0;
            settings.EndVelocity = 0;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 1.2f;
            settings.MaxStartSize = .8f;

            settings.MinEndSize = 0.5f;
            settings.MaxEndSize = 0.4f;

            settings.BlendState = BlendState.Additive;
        }
    }
}
