/*
 * Sets up a ModelFX with a five-entry ambient color table, a three-entry scale table and their
 * time, lerp and starting index values, then loads the model and texture it uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class BlockRFX : ModelFX
    {
        public BlockRFX()
        {
            m_ambients = new Vector3[]
            {
                new Vector3(0.5f),
                new Vector3(1f),
                new Vector3(1f),
                new Vector3(0.5f),
                new Vector3(0f)
            };
            m_ambientTime = 0.25f;
            m_ambientLerp = 1f;
            m_ambientIndex = 3;

            // Scaling
            m_scales = new float[] { 0.5f, 0.8f, 0.7f };
            m_scaleTime = 0.15f;
            m_scaleLerp = 1f;
            m_scaleIndex = 1;


            // Load Models here
            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordTimeSpellDash"));

            // Load Texture with basic options
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Effects/tex_superBlock"));
        }
    }
}
