/*
 * Configures a particle system on the same soul siphon texture as LifeLeverCounterFX. It has 180
 * particles that shrink from 0.5 to 0.2, with the same slight rotation, additive blend and light
 * grey to white colour range.
 */
namespace Evnelio.Particles {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;


    class SyphonCounterFX : ParticleSystem {

        public SyphonCounterFX(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings) {
            //Load the settings when settings the texture name.
            settings.TextureName = "Textures/Effects/tex_particle_soulSiphon";
            //Set how many particles you want in your pool.
            settings.MaxParticles = 180;
            
            // A DurationRandomness of zero gives every particle the same 0.2 s lifetime, unlike
            // the 0.2 randomness in LifeLeverCounterFX.
            settings.Duration = TimeSpan.FromSeconds(0.2f);
            settings.DurationRandomness = 0.0f;

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 0.0f;

            settings.MinRotateSpeed = -0.05f;
            settings.MaxRotateSpeed = 0.05f;

            // This start size is half that of LifeLeverCounterFX's particles.
            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 0.5f;
            settings.MinEndSize = 0.2f;
            settings.MaxEndSize = 0.2f;
            
            settings.BlendState = BlendState.Additive;

            settings.MinColor = new Color(1.0f, 1.0f, 1.0f);
            settings.MaxColor = new Color(0.8f, 0.8f, 0.8f);
        }
    }
}
