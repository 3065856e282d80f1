// Stand-in for the EasyStorage save-device library (not served): a save device on local files.
// Files are kept at <folder>/<container>/<file>; the folder is the environment variable
// EVNELIO_SAVE_DIR, or else LocalApplicationData/Evnelio.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A save device on the local disk. It is ready once its folder has been chosen.
    /// </summary>
    public abstract class SaveDevice : GameComponent, IAsyncSaveDevice
    {
        /// <summary>
        /// The environment variable that names the save folder.
        /// </summary>
        public const string FolderVariable = "EVNELIO_SAVE_DIR";

        private string m_folder;

        protected SaveDevice(Game _game)
            : base(_game)
        {
        }

        public bool IsReady { get { return m_folder != null; } }

        /// <summary>
        /// The save folder: EVNELIO_SAVE_DIR when set, else LocalApplicationData/Evnelio.
        /// </summary>
        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evnelio");
                }
                return folder;
            }
        }

        /// <summary>
        /// Chooses the save folder, creating it. Throws when it cannot be created.
        /// </summary>
        protected void ChooseFolder()
        {
            string folder = Folder;
            Directory.CreateDirectory(folder);
            m_folder = folder;
        }

        public bool FileExists(string _containerName, string _fileName)
        {
            return File.Exists(GetPath(_containerName, _fileName));
        }

        public void Load(string _containerName, string _fileName, FileAction _loadAction)
        {
            using (FileStream stream = File.OpenRead(GetPath(_containerName, _fileName)))
            {
                _loadAction(stream);
            }
        }

        /// <summary>
        /// Writes the file. The write is finished when this returns.
        /// </summary>
        public void SaveAsync(string _containerName, string _fileName, FileAction _saveAction)
        {
            string path = GetPath(_containerName, _fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                _saveAction(stream);
            }
        }

        private string GetPath(string _containerName, string _fileName)
        {
            if (m_folder == null)
            {
                throw new InvalidOperationException("No save device has been chosen.");
            }
            return Path.Combine(m_folder, _containerName, _fileName);
        }
    }
}
