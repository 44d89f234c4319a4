using System.IO.Abstractions;

namespace Morph.Server.FSLogic.DriveMapping
{
    public partial class NetworkDriveMapperProvider
    {
        /// <summary>
        /// The file system gives the drives the mapped disks query looks at.
        /// </summary>
        public NetworkDriveMapperProvider(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }
    }
}
