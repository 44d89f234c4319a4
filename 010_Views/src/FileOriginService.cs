/*
 * Tracks whether a project file in a server space is still the file it was linked to, and reports
 * that file's state. A FileOrigin.Linked record ties a file to its server through a SHA-256 hash
 * of host, port and space name, plus a normalized path, size and timestamp. CheckProjectAsync
 * first calls MatchesOrigin against the stored origin. It then calls FetchOriginAsync to browse
 * the space for the file's current listing, and HasChanged to compare the two, before streaming
 * and parsing the file. ServerContext carries the server URL and space name that feed both the
 * hash and the browse call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.ProjectSignatures;
using Morph.CSContracts.Util;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Model;

public sealed class FileOriginService
{
    /// <summary>
    /// Returns IdleState if the stored origin does not point at this server, space and path, or if
    /// HasChanged reports true for the freshly fetched origin. Otherwise the file is streamed and
    /// parsed. A valid signature yields CompletedState with editor and edit time. Any other
    /// outcome, including any read failure except cancellation, yields CompletedState with no
    /// snapshot. Cancellation propagates to the caller.
    /// </summary>
    public async Task<ProcessingState> CheckProjectAsync(
        IExtendedMorphServerApiClient extendedMorphServerApiClient,
        ApiSession session,
        string streamKey,
        FileOrigin previousOrigin,
        ServerContext context,
        string projectPath,
        CancellationToken token)
    {
        if (extendedMorphServerApiClient == null) throw new ArgumentNullException(nameof(extendedMorphServerApiClient));
        if (session == null) throw new ArgumentNullException(nameof(session));
        if (previousOrigin == null) throw new ArgumentNullException(nameof(previousOrigin));
        if (context == null) throw new ArgumentNullException(nameof(context));

        if (!MatchesOrigin(previousOrigin, context, projectPath))
        {
            return new ProcessingState.IdleState();
        }

        // This is a server round trip. If the file is missing, the result is FileOrigin.None,
        // which HasChanged always treats as changed.
        FileOrigin currentOrigin = await FetchOriginAsync(extendedMorphServerApiClient, session, context, projectPath, token);
        if (HasChanged(previousOrigin, currentOrigin))
        {
            return new ProcessingState.IdleState();
        }

        try
        {
            // Get streaming file from the server (which can be downloading a file or part of it)
            using (ServerStreamingData serverStreamingData = await extendedMorphServerApiClient.SpaceOpenStreamingDataAsync(session, streamKey, projectPath, token))
            {
                Project project = new Project();
                // Parsing happens while the server stream is open. The using block disposes the
                // stream on every exit path, including the return below and any exception.
                project.ReadStream(serverStreamingData.Stream, string.Empty, false);
                FSharpOption<ProcessingState.SnapshotInfo> snapshotInfo = FSharpOption<ProcessingState.SnapshotInfo>.None;

                // Only a ValidSignature result supplies editor and edit time; every other
                // verification result leaves snapshotInfo as None.
                if (project.VerificationResult is ProjectSignatureVerificationResult.ValidSignature signature)
                {
                    snapshotInfo = FSharpOption<ProcessingState.SnapshotInfo>.Some(
                        new ProcessingState.SnapshotInfo(
                            signature.EditedBy,
                            signature.LastEdited));
                }

                return new ProcessingState.CompletedState(snapshotInfo);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // We might have found the file, but we did not get valid project data
        }

        // No signature information because we failed to parse project data
        // Example: Improper Morph file found, or some legacy Signature version
        // which is not supported.
        return new ProcessingState.CompletedState(FSharpOption<ProcessingState.SnapshotInfo>.None);
    }

    /// <summary>
    /// A match needs three things: a Linked origin, an origin hash equal to the one computed from
    /// the current context, and project paths that are equal after NormalizePath when letter case
    /// is ignored. Null arguments throw rather than returning false.
    /// </summary>
    public bool MatchesOrigin(FileOrigin previousOrigin, ServerContext context, string filePath)
    {
        if (previousOrigin == null) throw new ArgumentNullException(nameof(previousOrigin));
        if (context == null) throw new ArgumentNullException(nameof(context));
        if (filePath == null) throw new ArgumentNullException(nameof(filePath));

        // We never match when we come from a different type of origin
        if (!(previousOrigin is FileOrigin.Linked linkedOrigin))
        {
            return false;
        }

        // Check if server address portion of hash is different
        if (ComputeOriginHash(context) != linkedOrigin.OriginHash)
        {
            return false;
        }

        if (
            !string.Equals(
                NormalizePath(linkedOrigin.ProjectPath),
                NormalizePath(filePath),
                StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Used on both sides of every path comparison and when a Linked origin is created, so stored
    /// and compared paths share one form. Any forward slashes left by PreparePath become
    /// backslashes.
    /// </summary>
    protected string NormalizePath(string path)
    {
        return NixBasedPathUtil.PreparePath(path, false, false, false).Replace('/', '\\');
    }

    /// <summary>
    /// Builds the Linked origin for a server file. editedBy is filled from the signature string
    /// only for a ValidSignature result, so origins created by FetchOriginAsync, which passes
    /// SignatureNotSupported, carry an empty string. The hash comes from the same ComputeOriginHash
    /// that MatchesOrigin uses, which keeps the two comparable.
    /// </summary>
    private FileOrigin CreateLinkedFileOrigin(
        ProjectSignatureVerificationResult projectSignatureVerificationResult,
        ServerContext context,
        string cloudFileName,
        long fileSize,
        DateTime lastModified)
    {
        if (projectSignatureVerificationResult == null) throw new ArgumentNullException(nameof(projectSignatureVerificationResult));
        if (context == null) throw new ArgumentNullException(nameof(context));
        if (cloudFileName == null) throw new ArgumentNullException(nameof(cloudFileName));

        var editedBy = string.Empty;
        // Check if we have edit information in file header
        if (projectSignatureVerificationResult is ProjectSignatureVerificationResult.ValidSignature signature)
        {
            editedBy = signature.SignatureString;
        }

        string pathFixed = NormalizePath(cloudFileName);

        return new FileOrigin.Linked(
            fileSize,
            lastModified,
            pathFixed,
            editedBy,
            ComputeOriginHash(context));
    }

    /// <summary>
    /// Returns a Base64 SHA-256 digest of a lowercased key string. For example, URL "srv:6330" with
    /// space "Default" gives "host=srv|port=6330|branch=default", and a null URL leaves only
    /// "|branch=default". Stored hashes are compared with plain string equality, so any change to
    /// the key format makes every stored origin stop matching.
    /// </summary>
    public string ComputeOriginHash(ServerContext context)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        var sb = new System.Text.StringBuilder();

        // Server URL part
        if (context.GetServerUrl() != null)
        {
            string serverUrl = context.GetServerUrl();
            if (!serverUrl.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter) &&
                !serverUrl.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter))
            {
                serverUrl = Uri.UriSchemeHttp + Uri.SchemeDelimiter + serverUrl;
            }

            if (Uri.TryCreate(serverUrl, UriKind.Absolute, out var parsed))
            {
                sb.Append("host=");
                sb.Append(parsed.Host.ToLowerInvariant());
                sb.Append('|');
                sb.Append("port=");

                var port = parsed.Port;
                if (port == 443) port = 80;          // https -> http
                sb.Append(port.ToString());
            }
            else
            {
                // Fallback, should never happen
                sb.Append("repo=");
                // Labelled "repo=" rather than "host=", so this key string never equals a key
                // built from a parsed host and port.
                sb.Append((context.GetServerUrl() ?? string.Empty).Trim().ToLowerInvariant());
            }
        }

        sb.Append('|');

        // Space part
        sb.Append("branch=");
        // A null space name counts as empty, and surrounding whitespace and letter case do not
        // affect the hash.
        sb.Append((context.GetSpaceName() ?? string.Empty).Trim().ToLowerInvariant());

        // Convert to string, hash it and Base64-encode the hash
        var stringToObfuscate = sb.ToString().ToLowerInvariant();

        using (var sha = System.Security.Cryptography.SHA256.Create())
        {
            var hashBytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(stringToObfuscate));
            return Convert.ToBase64String(hashBytes);
        }
    }

    /// <summary>
    /// cloudFolderPath is split into a folder and a file name. The folder is browsed in the
    /// context's space, and the file is matched by name ignoring case. A null browse result or a
    /// null file list behaves like a missing file and yields FileOrigin.None. A match yields a
    /// Linked origin built from the listing's size and last-modified time.
    /// </summary>
    public async Task<FileOrigin> FetchOriginAsync(
        IExtendedMorphServerApiClient extendedMorphServerApiClient,
        ApiSession session, 
        ServerContext context, 
        string cloudFolderPath, 
        CancellationToken token)
    {
        if (extendedMorphServerApiClient == null) throw new ArgumentNullException(nameof(extendedMorphServerApiClient));
        if (session == null) throw new ArgumentNullException(nameof(session));
        if (context == null) throw new ArgumentNullException(nameof(context));

        var tuple = NixBasedPathUtil.SplitPath(cloudFolderPath);
        string path = tuple.Item1;
        string fileName = tuple.Item2;

        var spaceBrowsingInfo = await extendedMorphServerApiClient.SpaceBrowseAsync(session, context.GetSpaceName(), path, token);
        var foundFile = spaceBrowsingInfo?.Files?
            .FirstOrDefault(f => string.Equals(f.Name, fileName, StringComparison.InvariantCultureIgnoreCase));

        if (foundFile != null)
        {
            return CreateLinkedFileOrigin(
                new ProjectSignatureVerificationResult.SignatureNotSupported(),
                context,
                cloudFolderPath, 
                foundFile.FileSizeBytes,
                foundFile.LastModified);
        }
        else
        {
            return new FileOrigin.None();
        }
    }

    /// <summary>
    /// Null arguments throw. A pair counts as changed if either origin is not Linked, if the origin
    /// hashes differ, or if the normalized project paths differ when case is ignored.
    /// </summary>
    public bool HasChanged(FileOrigin oldOrigin, FileOrigin newOrigin)
    {
        if (oldOrigin == null) throw new ArgumentNullException(nameof(oldOrigin));
        if (newOrigin == null) throw new ArgumentNullException(nameof(newOrigin));

        if (newOrigin is FileOrigin.Linked newFileOrigin)
        {
            if (oldOrigin is FileOrigin.Linked oldFileOrigin)
            {
                // Check if origin hash changed
                if (newFileOrigin.OriginHash != oldFileOrigin.OriginHash)
                {
                     return true;
                }

                // Check if project path changed
                if (!string.Equals(
                    NormalizePath(newFileOrigin.ProjectPath),
                    NormalizePath(oldFileOrigin.ProjectPath),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                // Check if nothing changed compared to last time we looked
                if (newFileOrigin.OriginalFileSize == oldFileOrigin.OriginalFileSize &&
                    newFileOrigin.OriginalFileDateTime == oldFileOrigin.OriginalFileDateTime)
                {
                    return true;
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Mutable holder for the server URL and space name. Either may be null: ComputeOriginHash then
    /// treats the URL as absent or the space as empty, while SpaceBrowseAsync receives the space
    /// name unchanged.
    /// </summary>
    public sealed class ServerContext
    {
        private string _serverUrl;
        private string _spaceName;

        public string GetServerUrl()
        {
            return _serverUrl;
        }

        public void SetServerUrl(string serverUrl)
        {
            _serverUrl = serverUrl;
        }

        public string GetSpaceName()
        {
            return _spaceName;
        }

        public void SetSpaceName(string spaceName)
        {
            _spaceName = spaceName;
        }

        public static ServerContext FromServerLink(ServerLink serverLink)
        {
            if (serverLink == null) throw new ArgumentNullException(nameof(serverLink));

            ServerContext context = new ServerContext();
            context.SetServerUrl(serverLink.ServerUrl);
            context.SetSpaceName(serverLink.SelectedSpaceName);
            return context;
        }

        public static ServerContext FromDataConnector(MorphServerDataConnector dataConnector)
        {
            if (dataConnector == null) throw new ArgumentNullException(nameof(dataConnector));

            ServerContext context = new ServerContext();
            context.SetServerUrl(dataConnector.ServerUrl);
            context.SetSpaceName(dataConnector.Space);
            return context;
        }
    }
}
