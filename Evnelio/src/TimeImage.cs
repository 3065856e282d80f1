/*
 * Sets up a ModelFX on the same dash model as ReturnCancelFX but with its own texture. It uses
 * ambient levels 0, 1 and 0, an ambient time of 0.25, and an ambient index that starts at 2, the
 * last entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class TimeImage : ModelFX
    {
        public TimeImage()
            : base()
        {
            m_ambients = new Vector3[] { 
                new Vector3(0f),
                new Vector3(1f),
                new Vector3(0f)
            };
            m_ambientTime = .25f;
            m_ambientLerp = 1f;
            m_ambientIndex = 2;
            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_swordTimeSpellDash"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_SwordTimeSpellDash"));
        }
    }
}
