/*
 * Sets up a particle system whose particles start with random velocities of up to one unit on each
 * axis, live about half a second, spin either way and shrink as they go.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    /// <summary>
    /// Slow, small, slightly tinted puff with non-premultiplied alpha blending rather than
    /// additive.
    /// </summary>
    class ChewterFX : ParticleSystem
    {
        public ChewterFX(Game game, ContentManager content)
            : base(game, content)
        { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_particleChewter";

            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(.5f);
            settings.DurationRandomness = .1f;

            settings.MinHorizontalVelocity = -1;
            settings.MaxHorizontalVelocity = 1;
            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            // Zero means particles take none of the emitter's own motion.
            settings.EmitterVelocitySensitivity = 0;
            // Particles keep 80% of their speed, so the puff drifts instead of stopping.
            settings.EndVelocity = 0.8f;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 1.2f;

            // End sizes sit below start sizes, so a particle that starts at 1.2 could end at 0.8,
            // two thirds as large.
            settings.MinEndSize = .6f;
            settings.MaxEndSize = .8f;

            settings.BlendState = BlendState.NonPremultiplied;
            settings.MinColor = new Color(0.8f, 0.8f, 0.8f);
            settings.MaxColor = new Color(1f, 1f, 1f);
        }
    }
}
