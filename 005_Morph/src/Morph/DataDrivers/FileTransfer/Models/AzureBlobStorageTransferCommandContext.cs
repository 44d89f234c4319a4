/*
 * Holds the blob container name a transfer command targets; a null name fails at construction.
 */
namespace Morph.DataDrivers.FileTransfer.Models;

public class AzureBlobStorageTransferCommandContext
	: FileTransferCommandContextBase
{
	public AzureBlobStorageTransferCommandContext(string containerName)
	{
		// Only null is rejected here, so an empty container name is still accepted.
		ContainerName = containerName ?? throw new ArgumentNullException(nameof(containerName));
	}

	public string ContainerName { get; }
}
