/*
 * Sets up a model effect that loads a dash mesh with a block texture and gives the base class two
 * tables with their timing, lerp and start index: five ambient levels and two scales. It also sets
 * a spin about the negative Z axis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class BlockFX : ModelFX
    {
        public BlockFX()
            : base()
        {
            m_ambients = new Vector3[5] 
                        { 
                            new Vector3(.5f), 
                            new Vector3(1f),
                            new Vector3(1f), 
                            new Vector3(.5f),
                            new Vector3(0f)
                        };

            m_ambientTime = .25f;
            m_ambientLerp = 1f;
            // Index 3 picks the fourth ambient entry, the .5 grey, which sits just before the zero
            // entry at index 4.
            m_ambientIndex = 3;

            m_scales = new float[]
                        {
                           .35f,  .55f
                        };

            m_scaleTime = .1f;
            m_scaleLerp = 1f;
            // Index 1 picks .55, the last of the two scale entries.
            m_scaleIndex = 1;

            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordTimeSpellDash"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_Block"));

            m_rotationSpeed = new Vector3(0, 0, -1);
        }
    }
}
