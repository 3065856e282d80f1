/*
 * Configures a smoke-textured particle system with a pool of 150 particles. Each lives 0.3 s, and
 * DurationRandomness keeps its default of zero. The particles spin between -1 and 1, shrink from
 * 0.8 to 0.5, keep an EndVelocity of 1 and blend additively.
 */
namespace Evnelio.Particles {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;


    class QuickFxLine : ParticleSystem {
        public QuickFxLine(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings) {
            //Load the settings when settings the texture name.
            settings.TextureName = "Textures/Effects/smoke";
            
            //Set how many particles you want in your pool.
            settings.MaxParticles = 150;
            
            settings.Duration = TimeSpan.FromSeconds(0.3);

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.EndVelocity = 1.0f;

            settings.MinRotateSpeed = -1.0f;
            settings.MaxRotateSpeed = 1.0f;

            settings.MinStartSize = 0.8f;
            settings.MaxStartSize = 0.8f;
            settings.MinEndSize = 0.5f;
            settings.MaxEndSize = 0.5f;
            
            settings.BlendState = BlendState.Additive;
            
            // Equal min and max give every particle the same dim yellowish-grey tint.
            settings.MinColor = new Color(0.4f, 0.4f, 0.3f);
            settings.MaxColor = new Color(0.4f, 0.4f, 0.3f);
        }
    }
}
