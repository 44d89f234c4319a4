/*
 * Resolves container and blob clients from one BlobServiceClient that is already authenticated,
 * with no scope limit. It reports Container scope and no scoped names, so any container the
 * identity can reach may be requested.
 */
using Azure.Core;
using Azure.Storage.Blobs;
using System;

namespace Morph.DataDrivers.AzureBlobStorage;

/// <summary>Auth via MSAL wrapper: GetContainerClient(nextcontainer) creates new containerClient</summary>
public sealed class MsalContainerClientResolver : IBlobContainerClientResolver
{
    private readonly BlobServiceClient service;
    public MsalContainerClientResolver(BlobServiceClient service) => this.service = service;
    /// <summary>
    /// Null scoped names tell callers that no container or blob is pinned, unlike a SAS resolver.
    /// </summary>
    public SasScope Scope => SasScope.Container;
    public string? ScopedContainerName => null;
    public string? ScopedBlobName => null;
    public BlobContainerClient GetContainerClient(string requestedContainerName) =>
        service.GetBlobContainerClient(requestedContainerName);
    public BlobClient GetBlobClient(string containerName, string blobName)
    {
        // The names are checked only here, not in GetContainerClient, and blank names fail with
        // InvalidOperationException.
        if (string.IsNullOrWhiteSpace(containerName)) throw new InvalidOperationException("containerName is empty");
        if (string.IsNullOrWhiteSpace(blobName)) throw new InvalidOperationException("blobName is empty");
        return service.GetBlobContainerClient(containerName).GetBlobClient(blobName);
    }
}
