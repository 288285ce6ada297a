using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace AvaGlide
{
    /// <summary>
    /// Event data that carries the PlayerIndex the event concerns.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Gets the player index relating to this event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
