using Azure.Storage.Blobs;

namespace Morph.DataDrivers.AzureBlobStorage;

/// <summary>
/// Resolves blob clients from a storage SAS URL, combining the SAS-provided
/// container/blob names with configured overrides for the actual operation-scoped target.
/// </summary>
public interface IBlobContainerClientResolver
{
    /// <summary>Gets a value indicating whether the storage SAS is container-scoped or blob-scoped.</summary>
    SasScope Scope { get; }

    /// <summary>Gets the configured container override for the selected operation, or the blob container from a blob-scoped SAS.</summary>
    string ScopedContainerName { get; }

    /// <summary>Gets the configured blob override for the selected operation, or the blob name from a blob-scoped SAS.</summary>
    string ScopedBlobName { get; }

    /// <summary>
    /// Gets a container client for operations that enumerate all blobs, such as file listing and bulk download.
    /// </summary>
    BlobContainerClient GetContainerClient(string requestedContainerName);

    /// <summary>
    /// Gets a blob client for operations that target one blob, such as drag, delete, and upload.
    /// </summary>
    BlobClient GetBlobClient(string containerName, string blobName);
}
