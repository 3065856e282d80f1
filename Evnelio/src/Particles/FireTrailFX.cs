/*
 * Sets up an additive fire trail: up to 60 particles live one second, move horizontally at random
 * speeds between -1 and 1, spin at up to 6 either way, and shrink from a start size of 1.5 to 3
 * down to 0.2 to 0.5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    class FireTrailFX : ParticleSystem
    {
        public FireTrailFX(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particle_fire";
            settings.MaxParticles = 60;
            settings.Duration = System.TimeSpan.FromSeconds(1);
            settings.MinHorizontalVelocity = -1.0f;
            settings.MaxHorizontalVelocity = 1.0f;
            settings.EmitterVelocitySensitivity = 0.0f;
            settings.EndVelocity = 1f;
            settings.MinRotateSpeed = -6;
            settings.MaxRotateSpeed = 6;
            //Start and End Size
            settings.MinStartSize = 1.5f;
            settings.MaxStartSize = 3f;
            settings.MinEndSize = 0.2f;
            settings.MaxEndSize = 0.5f;
            //Blend State and Color - Choose between AlphaBlend and Additive
            settings.BlendState = BlendState.Additive;
            // Particle tints range from a strong red up to white.
            settings.MinColor = new Color(1, 0.2f, 0.2f);
            settings.MaxColor = new Color(1f, 1f, 1f);
        }
    }
}
