/*
 * Parses a SAS URL and hands out blob clients only within the scope the token grants. A Blob-scope
 * SAS yields a single fixed BlobClient and refuses any container request. A Container-scope SAS
 * yields one container client, and any blob is reached beneath it. The scope comes from the "sr"
 * query parameter, or from whether the path names a blob when that parameter is missing. All
 * checks happen per call against the container and blob names captured in the constructor.
 */
using System.Collections.Generic;
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

namespace Morph.DataDrivers.AzureBlobStorage;

public sealed class SasClientResolver : IBlobContainerClientResolver
{
    private readonly BlobContainerClient? containerClient; // set only for Container-scope
    private readonly BlobClient? blobClient; // set only for Blob-scope
    private readonly SasScope scope;
    private readonly string? scopedContainer;
    private readonly string? scopedBlobName;
    public SasClientResolver(string sasUrl)
    {
        if (string.IsNullOrWhiteSpace(sasUrl))
            throw new ArgumentException("SAS url is empty", nameof(sasUrl));

        var uri = new Uri(sasUrl);

        // /{container}[/{blob}]
        var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 1)
            throw new ArgumentException("SAS url must point to a container or a blob", nameof(sasUrl));

        scopedContainer = parts[0];
        scopedBlobName = parts.Length > 1 ? string.Join("/", parts, 1, parts.Length - 1) : null;

        // resource type from sr= in query
        var qs = ParseQuery(uri.Query);
        qs.TryGetValue("sr", out var sr);
        // "sr=b" gives Blob and "sr=c" gives Container. With any other value, or none, a URL with
        // a blob segment is Blob scope and one without is Container scope.
        scope = string.Equals(sr, "b", StringComparison.OrdinalIgnoreCase)
            ? SasScope.Blob
            : string.Equals(sr, "c", StringComparison.OrdinalIgnoreCase)
                ? SasScope.Container
                : (scopedBlobName is null ? SasScope.Container : SasScope.Blob);

        if (scope == SasScope.Blob)
        {
            // An explicit sr=b on a container-only URL reaches this check and throws.
            if (string.IsNullOrWhiteSpace(scopedBlobName))
                throw new ArgumentException("SAS targets a blob but blob name is missing in URL", nameof(sasUrl));

            // The full URL with its query goes to BlobClient, so the SAS signature travels with
            // every request.
            blobClient = new BlobClient(uri);
            // no containerClient 
        }
        else
        {
            // container-level SAS: strip the blob segment off the URL            
            var builder = new UriBuilder(uri.Scheme, uri.Host, uri.Port) { Path = scopedContainer, Query = uri.Query.TrimStart('?') };
            var containerUri = builder.Uri;
            containerClient = new BlobContainerClient(containerUri);
            blobClient = null; // not allowed in container scope
        }
    }

    public SasScope Scope => scope;
    public string? ScopedContainerName => scopedContainer;
    public string? ScopedBlobName => scopedBlobName;

    public BlobContainerClient GetContainerClient(string requestedContainerName)
    {
        if (scope == SasScope.Blob)
        {
            throw new InvalidOperationException(
                $"This connector uses a Blob SAS scoped to '{scopedContainer}/{scopedBlobName}'. " +
                "You cannot select a different container.");
        }

        // The container name is compared case-insensitively, so "Data" matches a SAS scoped to
        // "data".
        if (!string.Equals(requestedContainerName, scopedContainer, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "This is container SAS scoped to '" + scopedContainer + "' only."
            );
        }
        return containerClient!;
    }

    public BlobClient GetBlobClient(string containerName, string blobName)
    {
        if (scope == SasScope.Blob)
        {
            // Both container and blob must equal the scoped pair, so "data/a/b.csv" passes and
            // "data/a/c.csv" throws.
            if (!string.Equals(containerName, scopedContainer, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(blobName, scopedBlobName, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    $"This is blob SAS scoped to '{scopedContainer}/{scopedBlobName}' only."
                );
            }
            return blobClient!; // the exact SAS-authorized blob
        }

        // Container scope: requested container must match the SAS container,
        // then the BlobClient is created under this container.
        var cc = GetContainerClient(containerName);
        return cc.GetBlobClient(blobName);
    }

    /// <summary>
    /// Keys are unescaped and looked up case-insensitively. For "?sv=1&amp;sr=c" the result is
    /// {sv:"1", sr:"c"}.
    /// </summary>
    public static Dictionary<string, string> ParseQuery(string query)
    {
        var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var parameter in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            // Splitting at the first '=' only keeps any later '=' inside the value. A parameter
            // without '=' maps to an empty string.
            var vals = parameter.Split('=', 2);
            var k = Uri.UnescapeDataString(vals[0]);
            var v = vals.Length > 1 ? Uri.UnescapeDataString(vals[1]) : string.Empty;
            // Duplicate keys do not throw; the last occurrence wins.
            dictionary[k] = v;
        }
        return dictionary;
    }
}
