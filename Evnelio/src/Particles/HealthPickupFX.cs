/*
 * Sets up an additive health pickup burst: up to 25 particles last about 2 seconds, start with
 * random speeds between -1.8 and 1.8 on both axes with an emitter velocity sensitivity of 0.3, do
 * not rotate, and shrink from 0.8 to 1 down to 0.4 to 0.6.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class HealthPickupFX : ParticleSystem
    {
        public HealthPickupFX(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_healthPickup";

            settings.MaxParticles = 25;

            settings.Duration = System.TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 0.2f;

            settings.MinHorizontalVelocity = -1.8f;
            settings.MaxHorizontalVelocity = 1.8f;

            settings.MinVerticalVelocity = -1.8f;
            settings.MaxVerticalVelocity = 1.8f;

            settings.EmitterVelocitySensitivity = 0.3f;

            settings.EndVelocity = 0.0f;

            settings.RandomRotation = 0.0f;

            //Start and End Size
            settings.MinStartSize = 0.8f;
            settings.MaxStartSize = 1f;

            settings.MinEndSize = 0.4f;
            settings.MaxEndSize = 0.6f;

            //Blend State and Color - Choose between AlphaBlend and Additive
            settings.BlendState = BlendState.Additive;

            // Tints range between white and a light grey.
            settings.MinColor = new Color(1f, 1f, 1f);
            settings.MaxColor = new Color(0.8f, 0.8f, 0.8f);

        }
    }
}
