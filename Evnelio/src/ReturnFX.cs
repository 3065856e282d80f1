using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    /// <summary>
    /// This works as a "bridge" between the game
    /// and the model effects. Loads a ceratin effect
    /// and initiates starting values.
    /// </summary>
    class ReturnFX : ModelFX
    {
        /// <summary>
        /// Needs Global.ScreenManager to be set before construction, because the model and texture
        /// load here.
        /// </summary>
        public ReturnFX() : base()
        {
            // Ambient brightness steps that the base class cycles through every 8 time units. It
            // starts on the last entry, full brightness.
            m_ambients = new Vector3[] 
            {
                new Vector3(0.0f),
                new Vector3(0.5f),
                new Vector3(0.75f),
                new Vector3(1.0f)
            };

            m_ambientTime = 8.0f;
            m_ambientLerp = 1.0f;
            m_ambientIndex = 3;

            // Scale pulses between 0.9 and 1.2 every 6 units, starting at index 1 (1.2). The index
            // must stay inside the array.
            m_scales = new float[]
            {
                0.9f,
                1.2f
            };

            m_scaleTime = 6.0f;
            m_scaleLerp = 1.0f;
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>(
                "Models/Effects/fx_swordTimeSpellDash"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Effects/tex_timeSpiralFX"));

            // Negative Z spin makes the spiral turn clockwise about its own axis.
            m_rotationSpeed = new Vector3(0.0f, 0.0f, -3.0f);
        }
    }
}
