// Stand-in for the Xbox system services' privilege error (GamerServices): thrown when a signed-in
// profile may not use a service. The PC stand-ins never throw it; the game catches it.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A signed-in profile lacks the privilege for the service asked for.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
            : base("The signed-in profile does not have the privilege for this service.")
        {
        }
    }
}
