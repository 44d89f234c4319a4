/*
 * Builds a SharePoint file transfer client asynchronously: the factory awaits the handler's own
 * asynchronous creation from the connector, session pool and library title, then passes that
 * handler to the base client.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service
{
	public class SharePointFileTransferClient : FileTransferClient
	{
		public static async Task<SharePointFileTransferClient> Create(SharePointDataConnector connector, IFileSessionPool fileSessionPool, string documentLibraryTitle, CancellationToken cancellationToken)
		{
			var handler = await SharePointFileTransferHandler.Create(connector, fileSessionPool, documentLibraryTitle, cancellationToken);
			return new SharePointFileTransferClient(handler);
		}

		/// <summary>
		/// Lets a caller that already holds a handler skip the asynchronous factory.
		/// </summary>
		public SharePointFileTransferClient(SharePointFileTransferHandler handler) 
			: base(handler)
		{
		}
	}
}
