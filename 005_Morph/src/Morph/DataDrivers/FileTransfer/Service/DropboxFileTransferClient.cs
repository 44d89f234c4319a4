using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;

namespace Morph.DataDrivers.FileTransfer.Service
{
    /// <summary>
    /// File transfer client of Dropbox: the shared client operations over a <see cref="DropboxFileTransferHandler"/>.
    /// </summary>
    public class DropboxFileTransferClient : FileTransferClient
    {
        /// <summary>
        /// Null is rejected before the handler is constructed.
        /// </summary>
        public DropboxFileTransferClient(DropboxDataConnector connector, IFileSessionPool fileSessionPool) : base(new DropboxFileTransferHandler(connector ?? throw new ArgumentNullException(nameof(connector)), fileSessionPool))
        {
        }
    }
}
