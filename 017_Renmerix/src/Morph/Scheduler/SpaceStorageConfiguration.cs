using System;
using System.IO.Abstractions;

namespace Morph.Scheduler
{
    /// <summary>
    /// Where the spaces are stored: the root folder that holds one folder per space, and the file
    /// system the storage is reached through.
    /// </summary>
    [Serializable]
    public sealed class SpaceStorageConfiguration
    {
        public SpaceStorageConfiguration(string rootFolder, IFileSystem fileSystem)
        {
            RootFolder = rootFolder ?? throw new ArgumentNullException(nameof(rootFolder));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public string RootFolder { get; }

        public IFileSystem FileSystem { get; }
    }
}
