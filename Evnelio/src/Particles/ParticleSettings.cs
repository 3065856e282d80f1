/*
 * Holds the tuning values a particle system is given. Any field that a subclass's
 * InitializeSettings leaves alone keeps the default set here.
 */
namespace Evnelio.Particles {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;


    public class ParticleSettings {
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness;
        public float EmitterVelocitySensitivity = 1;

        public Vector3 Gravity = Vector3.Zero;

        public float EndVelocity = 1;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        public float MinRotateSpeed;
        public float MaxRotateSpeed;
        public float RandomRotation = 1;

        /// <summary>
        /// None of the particle systems here set these velocity ranges, so they stay at 0.
        /// </summary>
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;

        /// <summary>
        /// Size defaults of 100 are far above the 0.2 to 1.0 sizes that the particle systems here
        /// choose, and each of those systems sets all four.
        /// </summary>
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        /// <summary>
        /// Name of the texture used by the particle system.
        /// </summary>
        public string TextureName;

        /// <summary>
        /// Controls how the particle system is blended into the scene.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
