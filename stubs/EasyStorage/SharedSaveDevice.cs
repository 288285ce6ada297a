// Stand-in for the EasyStorage library's SharedSaveDevice (save-device helper for XNA): the save
// device for files every player shares, kept directly in the save folder.
using System;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A save device shared by all players. Any player may choose its storage device.
    /// </summary>
    public class SharedSaveDevice : SaveDevice
    {
        /// <summary>
        /// Null: any player may choose.
        /// </summary>
        protected override PlayerIndex? PlayerToPrompt { get { return null; } }

        /// <summary>
        /// Shared files live directly in the save folder.
        /// </summary>
        protected override string DeviceFolderName { get { return string.Empty; } }
    }
}
