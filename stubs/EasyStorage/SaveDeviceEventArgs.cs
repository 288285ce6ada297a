// Stand-in for the EasyStorage library's SaveDeviceEventArgs and SaveDeviceEventResponse
// (save-device helper for XNA): what a handler answers when no device is chosen or a device goes.
using System;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// What a save device does after a handler saw the selector canceled or the device go.
    /// </summary>
    public enum SaveDeviceEventResponse
    {
        /// <summary>The device stays without a storage device.</summary>
        Nothing,
        /// <summary>The device prompts for a storage device again.</summary>
        Prompt,
    }

    /// <summary>
    /// Arguments of SaveDevice.DeviceSelectorCanceled and SaveDevice.DeviceDisconnected.
    /// </summary>
    public class SaveDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets what the device does next. It starts as Nothing.
        /// </summary>
        public SaveDeviceEventResponse Response { get; set; }

        /// <summary>
        /// Gets or sets the player who is prompted; null when any player may choose.
        /// </summary>
        public PlayerIndex? PlayerToPrompt { get; set; }
    }
}
