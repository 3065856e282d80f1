// Stand-in for the Xbox system services component (GamerServices). On a PC there are no system
// services to pump, so it is a plain GameComponent that lets the game add it.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Component the game adds so that the system services run; on a PC it has nothing to do.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game _game)
            : base(_game)
        {
        }
    }
}
