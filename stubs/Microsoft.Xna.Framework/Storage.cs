// Stand-in for the console's storage device on this machine: a folder, named by the setting
// XNA_STORAGE_DEVICE (by default StorageDevice beside the program).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        string folder;

        internal StorageDevice()
        {
            folder = Environment.GetEnvironmentVariable("XNA_STORAGE_DEVICE");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(AppContext.BaseDirectory, "StorageDevice");
            }
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Fixed true in this stub; XNA reports whether the storage device is still connected.
        /// </summary>
        public bool IsConnected { get { return true; } }

        public long FreeSpace { get { return new DriveInfo(Path.GetFullPath(folder)).AvailableFreeSpace; } }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(folder, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
