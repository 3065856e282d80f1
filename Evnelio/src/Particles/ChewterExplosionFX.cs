/*
 * Sets up a small particle burst: at most 10 short-lived particles that spread with random speeds
 * of up to 2 on both axes. They slow down, grow and spin, tinted between pale yellow and white.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    /// <summary>
    /// Custom particle system for the chewter explosion.
    /// </summary>
    class ChewterExplosionFX : ParticleSystem
    {
        public ChewterExplosionFX(Game game, ContentManager content) : base(game, content) { }


        /// <summary>
        /// Sets up the custom choice of particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particleChewter";

            settings.MaxParticles = 10;

            // Particles live about 0.3 seconds, varied by DurationRandomness.
            settings.Duration = TimeSpan.FromSeconds(0.3);

            settings.DurationRandomness = 0.2f;

            settings.MinHorizontalVelocity = -2f;
            settings.MaxHorizontalVelocity = 2f;

            settings.MinVerticalVelocity = -2f;
            settings.MaxVerticalVelocity = 2f;

            // This time we use no emitter velocity.
            settings.EmitterVelocitySensitivity = 0f;

            settings.EndVelocity = 0.2f;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            // Start sizes 0.5 to 0.8 grow to end sizes 1.5 to 1.8, so each particle roughly
            // doubles or triples while it lives.
            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 0.8f;

            settings.MinEndSize = 1.5f;
            settings.MaxEndSize = 1.8f;

            // Non-premultiplied blending is used, with colours picked between (0.8, 0.8, 0.5) and
            // white.
            settings.BlendState = BlendState.NonPremultiplied;
            settings.MinColor = new Color(0.8f, 0.8f, 0.5f);
            settings.MaxColor = new Color(1f, 1f, 1f);
        }
    }
}
