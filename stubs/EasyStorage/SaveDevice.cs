// Stand-in for the EasyStorage library's SaveDevice (save-device helper for XNA): a game component
// that stores files in folders on this computer. The save folder is the AVAGLIDE_SAVE_DIR
// environment variable when set, else AvaGlide under the user's local application data folder.
// Each container is a folder in the device's folder, each file a file in it.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A save device. PromptForDevice asks for a storage device; the device's next Update chooses
    /// its folder, becomes ready and raises DeviceSelected, or raises DeviceSelectorCanceled when
    /// the folder can't be made. A ready device whose folder is gone raises DeviceDisconnected.
    /// </summary>
    public abstract class SaveDevice : GameComponent, ISaveDevice
    {
        #region Constants

        /// <summary>
        /// The environment variable that names the save folder, e.g. a temporary folder for tests.
        /// </summary>
        public const string SaveFolderVariable = "AVAGLIDE_SAVE_DIR";

        #endregion

        #region Fields

        private bool promptPending;
        private bool isReady;
        private string deviceFolder;
        private bool allowGarbageCreation = true;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a storage device has been chosen and the device is ready.
        /// </summary>
        public event EventHandler DeviceSelected;

        /// <summary>
        /// Raised when no storage device was chosen. The handler sets the response.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;

        /// <summary>
        /// Raised when the chosen storage device is gone. The handler sets the response.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether a storage device is chosen, so files can be loaded and saved.
        /// </summary>
        public bool IsReady { get { return isReady; } }

        /// <summary>
        /// Gets or sets whether the device may create garbage while the game plays. Files are
        /// written the same way either way.
        /// </summary>
        public bool AllowGarbageCreation
        {
            get { return allowGarbageCreation; }
            set { allowGarbageCreation = value; }
        }

        /// <summary>
        /// Gets the player the prompt is for; null when any player may choose.
        /// </summary>
        protected abstract PlayerIndex? PlayerToPrompt { get; }

        /// <summary>
        /// Gets the name of this device's folder within the save folder; empty for the save
        /// folder itself.
        /// </summary>
        protected abstract string DeviceFolderName { get; }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates a device with no storage device chosen. It belongs to no game until it is added
        /// to a game's components.
        /// </summary>
        protected SaveDevice()
            : base(null)
        {
        }

        #endregion

        #region Device Selection

        /// <summary>
        /// Asks for a storage device. The choice is made at the device's next Update.
        /// </summary>
        public void PromptForDevice()
        {
            promptPending = true;
        }

        /// <summary>
        /// Notices a storage device that has gone and makes a choice asked for by PromptForDevice.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (isReady && !Directory.Exists(deviceFolder))
            {
                isReady = false;
                promptPending |= AskForResponse(DeviceDisconnected);
            }

            if (promptPending)
            {
                promptPending = false;
                SelectDevice();
            }

            base.Update(gameTime);
        }

        private void SelectDevice()
        {
            string saveFolder = Environment.GetEnvironmentVariable(SaveFolderVariable);
            if (string.IsNullOrEmpty(saveFolder))
            {
                saveFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AvaGlide");
            }

            try
            {
                deviceFolder = Path.Combine(saveFolder, DeviceFolderName);
                Directory.CreateDirectory(deviceFolder);
            }
            catch (IOException)
            {
                CancelSelection();
                return;
            }
            catch (UnauthorizedAccessException)
            {
                CancelSelection();
                return;
            }

            isReady = true;
            if (DeviceSelected != null)
                DeviceSelected(this, EventArgs.Empty);
        }

        private void CancelSelection()
        {
            isReady = false;
            promptPending = AskForResponse(DeviceSelectorCanceled);
        }

        /// <summary>
        /// Raises a device event and returns whether its handler asked for a new prompt.
        /// </summary>
        private bool AskForResponse(EventHandler<SaveDeviceEventArgs> deviceEvent)
        {
            SaveDeviceEventArgs args = new SaveDeviceEventArgs();
            args.PlayerToPrompt = PlayerToPrompt;
            if (deviceEvent != null)
                deviceEvent(this, args);
            return args.Response == SaveDeviceEventResponse.Prompt;
        }

        #endregion

        #region Files

        /// <summary>
        /// Returns whether a file exists in a container; false while no device is chosen.
        /// </summary>
        public bool FileExists(string containerName, string fileName)
        {
            return isReady && File.Exists(GetFilePath(containerName, fileName));
        }

        /// <summary>
        /// Opens a file of a container for reading and hands it to an action.
        /// </summary>
        /// <exception cref="InvalidOperationException">No device is chosen.</exception>
        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(GetFilePath(containerName, fileName)))
            {
                loadAction(stream);
            }
        }

        /// <summary>
        /// Creates or replaces a file of a container, making the container if needed, and hands
        /// it to an action to write.
        /// </summary>
        /// <exception cref="InvalidOperationException">No device is chosen.</exception>
        public void Save(string containerName, string fileName, FileAction saveAction)
        {
            string path = GetFilePath(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                saveAction(stream);
            }
        }

        private string GetFilePath(string containerName, string fileName)
        {
            if (!isReady)
                throw new InvalidOperationException("No storage device is chosen.");
            return Path.Combine(deviceFolder, containerName, fileName);
        }

        #endregion
    }
}
