// Stand-in for the EasyStorage library's ISaveDevice and FileAction (save-device helper for XNA),
// with AllowGarbageCreation, the member this project added to the interface.
using System;
using System.IO;

namespace EasyStorage
{
    /// <summary>
    /// Reads or writes one open file. The file is closed after the action returns, so the action
    /// may close the stream itself or leave it open.
    /// </summary>
    public delegate void FileAction(Stream stream);

    /// <summary>
    /// A place that stores files in named containers. Loads and saves run to the end inside the
    /// call.
    /// </summary>
    public interface ISaveDevice
    {
        /// <summary>
        /// Gets or sets whether the device may create garbage while the game plays. The game sets
        /// it false during play and true again afterwards.
        /// </summary>
        bool AllowGarbageCreation { get; set; }

        /// <summary>
        /// Returns whether a file exists in a container.
        /// </summary>
        bool FileExists(string containerName, string fileName);

        /// <summary>
        /// Opens a file of a container for reading and hands it to an action.
        /// </summary>
        void Load(string containerName, string fileName, FileAction loadAction);

        /// <summary>
        /// Creates or replaces a file of a container and hands it to an action to write.
        /// </summary>
        void Save(string containerName, string fileName, FileAction saveAction);
    }
}
