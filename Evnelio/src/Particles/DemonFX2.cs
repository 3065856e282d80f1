/*
 * Sets up a dark particle effect: up to 75 particles live about 0.7 seconds, start with random
 * horizontal and vertical speeds between -0.8 and 0.8, spin at up to 6 in either direction, and
 * are drawn with non-premultiplied blending at sizes between 0.5 and 0.8.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class DemonFX2 : ParticleSystem
    {
        public DemonFX2(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_Darkness2";

            settings.MaxParticles = 75;

            settings.Duration = System.TimeSpan.FromSeconds(0.7f);

            settings.DurationRandomness = 0.2f;

            settings.MinHorizontalVelocity = -0.8f;
            settings.MaxHorizontalVelocity = 0.8f;

            settings.MinVerticalVelocity = -0.8f;
            settings.MaxVerticalVelocity = 0.8f;

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.3f;

            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;

            //Start and End Size
            settings.MinStartSize = 0.8f;
            settings.MaxStartSize = 0.5f;

            settings.MinEndSize = 0.8f;
            settings.MaxEndSize = 0.5f;

            //Blend State and Color - Choose between AlphaBlend and Additive
            settings.BlendState = BlendState.NonPremultiplied;
        }
    }
}
