/*
 * Event data carrying the PlayerIndex of the player who raised an event, set once in the
 * constructor and only read afterwards.
 */
namespace Evnelio
{
    using Microsoft.Xna.Framework;
    using System;

    public class PlayerIndexEventArgs : EventArgs
    {
        private PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get
            {
                return this.playerIndex;
            }
        }
    }
}
