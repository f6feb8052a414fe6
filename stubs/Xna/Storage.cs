// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: storage. A container is a real folder, <user's documents>/SavedGames/<name>, made when opened.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice() { }

        public bool IsConnected => true;

        public StorageContainer OpenContainer(string titleName)
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
            return new StorageContainer(Path.Combine(documents, "SavedGames", titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }

        public void Dispose() { }
    }
}
