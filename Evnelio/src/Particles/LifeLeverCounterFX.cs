/*
 * Configures a particle system on the soul siphon texture. It keeps a pool of 35 particles that
 * live about 0.6 s, with a duration randomness of 0.2 and an emitter velocity sensitivity of zero.
 * The particles rotate slightly, shrink from 1.0 to 0.4, and blend additively in light grey to
 * white. Only InitializeSettings is overridden.
 */
namespace Evnelio.Particles {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;


    class LifeLeverCounterFX : ParticleSystem {

        public LifeLeverCounterFX(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings) {
            //Load the settings when settings the texture name.
            settings.TextureName = "Textures/Effects/tex_particle_soulSiphon";
            //Set how many particles you want in your pool.
            settings.MaxParticles = 35;
            
            settings.Duration = TimeSpan.FromSeconds(0.6f);
            settings.DurationRandomness = 0.2f;

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.0f;

            settings.MinRotateSpeed = -0.05f;
            settings.MaxRotateSpeed = 0.05f;

            // Min and max are equal, so every particle gets the same start and end size.
            settings.MinStartSize = 1.0f;
            settings.MaxStartSize = 1.0f;
            settings.MinEndSize = 0.4f;
            settings.MaxEndSize = 0.4f;
            
            settings.BlendState = BlendState.Additive;

            settings.MinColor = new Color(1.0f, 1.0f, 1.0f);
            settings.MaxColor = new Color(0.8f, 0.8f, 0.8f);
        }
    }
}
