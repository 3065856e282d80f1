// Stand-in for the EasyStorage save-device library (not served): the device interface and the
// file callback. The working device is SaveDevice, on local files.
using System.IO;

namespace EasyStorage
{
    /// <summary>
    /// Reads or writes one file's stream.
    /// </summary>
    public delegate void FileAction(Stream stream);

    /// <summary>
    /// A place where the game keeps its files, in named containers.
    /// </summary>
    public interface IAsyncSaveDevice
    {
        /// <summary>
        /// True once a device has been chosen and can be used.
        /// </summary>
        bool IsReady { get; }

        bool FileExists(string _containerName, string _fileName);

        /// <summary>
        /// Opens the file for reading and hands its stream to the action; done when it returns.
        /// </summary>
        void Load(string _containerName, string _fileName, FileAction _loadAction);

        /// <summary>
        /// Creates or replaces the file and hands its stream to the action.
        /// </summary>
        void SaveAsync(string _containerName, string _fileName, FileAction _saveAction);
    }
}
