/*
 * Configures a particle system for a short additive burst: up to 50 textured particles, each
 * living 1.5 seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.Particles
{
    /// <summary>
    /// Particle system for the sparkle shown when a quest item is picked up.
    /// </summary>
    class QuestItemFX : ParticleSystem
    {
        public QuestItemFX(Game game, ContentManager content)
            : base(game, content)
        { }

        /// <summary>
        /// Sets up the particle settings for this effect.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Effects/tex_itemGet";

            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            // Velocities are drawn between -3 and 3 on both axes, so particles spread in every
            // direction.
            settings.MinHorizontalVelocity = -3;
            settings.MaxHorizontalVelocity = 3;

            settings.MinVerticalVelocity = -3f;
            settings.MaxVerticalVelocity = 3f;

            settings.EndVelocity = 0.3f;

            settings.MinRotateSpeed = -3;
            settings.MaxRotateSpeed = 3;

            settings.MinStartSize = 1.25f;
            settings.MaxStartSize = 1.75f;

            settings.MinEndSize = 1.25f;
            settings.MaxEndSize = 1.75f;

            // Additive blending brightens where particles overlap, and colors range from pale blue
            // to white.
            settings.BlendState = BlendState.Additive;

            settings.MinColor = new Color(0.8f, 0.8f, 1f);
            settings.MaxColor = new Color(1f, 1f, 1f);
        }
    }
}
