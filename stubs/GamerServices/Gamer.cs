// Stand-in for the Xbox sign-in service (GamerServices): Gamer, SignedInGamer and the list of
// signed-in gamers. A PC has no profiles, so nobody is signed in; only a test adds a gamer.
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player profile.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection m_signedInGamers = new SignedInGamerCollection();

        /// <summary>
        /// The gamers signed in on this machine. Empty on a PC; tests may Add gamers to it.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get { return m_signedInGamers; } }
    }

    /// <summary>
    /// A profile signed in on a controller.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        private readonly PlayerIndex m_playerIndex;

        public SignedInGamer(PlayerIndex _playerIndex)
        {
            m_playerIndex = _playerIndex;
        }

        /// <summary>
        /// The controller this gamer signed in on.
        /// </summary>
        public PlayerIndex PlayerIndex { get { return m_playerIndex; } }
    }

    /// <summary>
    /// The signed-in gamers, by position (Count and an int indexer).
    /// </summary>
    public class SignedInGamerCollection : Collection<SignedInGamer>
    {
    }
}
