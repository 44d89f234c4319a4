/*
 * Bundles an open session with the command context it serves, so handler code passes both as one
 * object that cannot change after construction.
 */
using Morph.DataDrivers.FileTransfer.Models;
using System;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    public class FileTransferHandlerContext
    {
        readonly FileTransferSession session;
        readonly FileTransferCommandContextBase commandContextBase;

        /// <summary>
        /// Both arguments are required; a null one throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public FileTransferHandlerContext(FileTransferSession session, FileTransferCommandContextBase commandContextBase)
        {
            this.session = session ?? throw new ArgumentNullException("session");
            this.commandContextBase = commandContextBase ?? throw new ArgumentNullException("commandContextBase");
        }

        public FileTransferSession Session => session;

        public FileTransferCommandContextBase CommandContextBase => commandContextBase;
    }
}
