/*
 * Abstract base for file transfer handlers: subclasses open or reuse sessions and shape remote
 * paths, while the base holds the injected session pool for them and supplies default temp naming.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    abstract public class FileTransferHandlerBase : IKnowPathCombine
    {
        /// <summary>
        /// Set once by the constructor and stored as given; subclasses reach it through
        /// SessionPool.
        /// </summary>
        readonly IFileSessionPool sessionPool;

        public abstract Task<FileTransferSession> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken);

        public abstract string PrepareRemoteFilePath(string input);

        public abstract string PrepareRemoteFolderPath(string input);

        public abstract string PathCombine(string folder, string file);

        protected FileTransferHandlerBase(IFileSessionPool sessionPool)
        {
            this.sessionPool = sessionPool;
        }

        protected IFileSessionPool SessionPool => sessionPool;

        /// <summary>
        /// The default returns a random, extensionless name from FileSystemUtil with unique set,
        /// without using originalFileName.
        /// </summary>
        public virtual string GenerateRandomRemoteTempFilename(string originalFileName)
        {
            return FileSystemUtil.GenerateRandomTempFileName(extension: string.Empty, unique: true);
        }

        /// <summary>
        /// Defaults to false; subclasses override it to ask for entity-type checks.
        /// </summary>
        public virtual bool ExplicitlyCheckEntityType => false;
    }
}
