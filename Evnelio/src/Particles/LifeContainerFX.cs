/*
 * Sets up a particle system that draws the health pickup texture with additive blending: at most
 * 25 particles, each lasting about two seconds with some random variation.
 */
namespace Evnelio.Particles {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    class LifeContainerFX : ParticleSystem
    {
        public LifeContainerFX(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_healthPickup";

            settings.MaxParticles = 25;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 0.2f;

            settings.MinHorizontalVelocity = -2;
            settings.MaxHorizontalVelocity = 2;

            // The vertical range, -1 to 2, leans toward positive values, unlike the symmetric -2
            // to 2 horizontal range.
            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 2;

            settings.EndVelocity = 0;

            settings.RandomRotation = 0;

            // End sizes (0.4 to 0.6) sit below start sizes (0.8 to 1.2).
            settings.MinStartSize = 0.8f;
            settings.MaxStartSize = 1.2f;

            settings.MinEndSize = 0.4f;
            settings.MaxEndSize = 0.6f;

            settings.BlendState = BlendState.Additive;

            // Colors range from pure white to light grey.
            settings.MinColor = new Color(1f, 1f, 1f);
            settings.MaxColor = new Color(0.8f, 0.8f, 0.8f);
        }
    }
}
