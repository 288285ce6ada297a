// Stand-in for the EasyStorage library's PlayerSaveDevice (save-device helper for XNA): the save
// device of one player, kept in that player's folder within the save folder (e.g. PlayerTwo).
using System;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A save device that belongs to one player.
    /// </summary>
    public class PlayerSaveDevice : SaveDevice
    {
        private readonly PlayerIndex player;

        /// <summary>
        /// Creates the save device of a player.
        /// </summary>
        public PlayerSaveDevice(PlayerIndex player)
        {
            this.player = player;
        }

        /// <summary>
        /// The player the device belongs to.
        /// </summary>
        protected override PlayerIndex? PlayerToPrompt { get { return player; } }

        /// <summary>
        /// "Player" followed by the player's index, e.g. PlayerTwo.
        /// </summary>
        protected override string DeviceFolderName { get { return "Player" + player; } }
    }
}
