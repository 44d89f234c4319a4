using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class DropboxFileTransferClient : FileTransferClient
    {
        public DropboxFileTransferClient(DropboxDataConnector connector, IFileSessionPool fileSessionPool) : base(new DropboxFileTransferHandler(connector ?? throw new ArgumentNullException(nameof(connector)), fileSessionPool))
        {
        }
    }
}
