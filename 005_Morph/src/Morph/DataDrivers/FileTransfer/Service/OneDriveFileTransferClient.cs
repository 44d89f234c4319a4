/*
 * Transfer client for OneDrive that builds a OneDrive handler from the connector and the session
 * pool, and rejects a null connector with ArgumentNullException.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class OneDriveFileTransferClient : FileTransferClient
    {
        public OneDriveFileTransferClient(OneDriveDataConnector userCredential, IFileSessionPool fileSessionPool) : base(new OneDriveFileTransferHandler(userCredential ?? throw new ArgumentNullException(nameof(userCredential)), fileSessionPool))
        {
        }
    }
}
