/*
 * Adapts a OneDrive location to the transfer-service base adapter by building its transfer client
 * from the stored connector and the base class's session pool.
 */
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager.Adapters;

public class OneDriveAdapter: FileTransferServiceBasedAdapter
{
    private readonly OneDriveDataConnector oneDriveConnector;
    
    public OneDriveAdapter(FileTask task, OneDriveDataConnector dataConnector, IFileSessionPool sessionPool, OneDriveLocation location) : base(task, location, sessionPool)
    {
        oneDriveConnector = dataConnector;
    }

    protected override Task<FileTransferClient> CreateFileTransferClientAsync()
    {
        // Construction is synchronous, so Task.FromResult wraps it; the cast makes the result
        // Task<FileTransferClient>, matching the override's return type.
        return Task.FromResult(new OneDriveFileTransferClient(oneDriveConnector, FileSessionPool) as FileTransferClient);
    }
}
