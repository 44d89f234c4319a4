/*
 * Builds a SharePoint files browser client around the given SharePoint handler. A null handler
 * throws ArgumentNullException before the client is constructed.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Disposable;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public static partial class FilesBrowserClientFactory
    {
        public static SharePointFilesBrowserClient BuildFor(SharePointFileTransferHandler fileTransferHandler)
        {
            if (fileTransferHandler == null)
                throw new ArgumentNullException(nameof(fileTransferHandler));

            return new SharePointFilesBrowserClient(fileTransferHandler);
        }
    }
}
