/*
 * Maps the program's file-transfer operations onto an S3-compatible bucket: listing, existence
 * checks, single-file and whole-folder upload and download, delete, copy and folder creation. Each
 * public operation first resolves the S3 command context and a pooled AmazonS3Client from the
 * handler context. It then builds an SDK request that carries the bucket name and the connector's
 * requester-pays setting, and translates SDK failures into FileTransferException,
 * ServerFileNotFoundException or ServerFolderNotFoundException. Folders exist only as key prefixes
 * ending in the path delimiter, so folder checks, listings and deletes all work through prefix
 * listings. After uploads, an optional background sweep aborts stale multipart uploads started by
 * the same caller identity. The sweep is gated through a shared cleanup helper keyed by access key
 * and bucket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileTransfer.Handlers;

/// <summary>
/// Implements each capability interface with one S3 call pattern. It holds no per-request state,
/// only the connector and the cleanup age, so the per-call bucket and region always come from the
/// command context in the handler context.
/// </summary>
public sealed class S3FileTransferHandler :
    FileTransferHandlerBase,
    ICanListFilesAsync,
    ICanDownloadFileStreamAsync,
    ICanCheckIsRemoteFileExists,
    ICanUploadFileStreamAsync,
    ICanDeleteFileAsync,
    ICanUploadEntireFolderAsync,
    ICanDownloadEntireFolderAsync,
    IShouldDoPostUploadRoutineAsync,
    ICanCreateFolder,
    ICanCopyFile,
    ICanDeleteFolder,
    ICanCheckIsRemoteFolderExists
{
    #region fields
    /// <summary>
    /// Supplies the connector id and auth version for session pooling, the requester-pays flag, the
    /// access key id used as the cleanup key, and the switch that enables the multipart cleanup.
    /// </summary>
    private readonly AmazonS3CompatibleDataConnector _amazonS3CompatibleDataConnector;
    /// <summary>
    /// Age threshold for aborting incomplete multipart uploads, defaulting to seven days; it is
    /// read only when DoPostUploadRoutine builds the cleanup state.
    /// </summary>
    private TimeSpan _deleteIncompleteMultipartUploadsAfter = TimeSpan.FromDays(7);
    /// <summary>
    /// Platform-dependent set of characters that a local file name may not contain, used to reject
    /// downloaded object names.
    /// </summary>
    private readonly char[] _invalidFileNameChars = Path.GetInvalidFileNameChars();
    public const int S3OBJECTS_LISTING_PAGE_SIZE = 100;
    /// <summary>
    /// Maximum number of uploads requested per ListMultipartUploads page during the cleanup sweep.
    /// </summary>
    public const int MULTIPART_UPLOADS_LISTING_PAGE_SIZE = 100;
    #endregion

    public S3FileTransferHandler(
        AmazonS3CompatibleDataConnector amazonS3CompatibleDataConnector,
        IFileSessionPool sessionPool) : base(sessionPool)
    {
        _amazonS3CompatibleDataConnector = amazonS3CompatibleDataConnector;
    }

    #region properties

    public TimeSpan DeleteIncompleteMultipartUploadsAfter
    {
        get => _deleteIncompleteMultipartUploadsAfter;
        set
        {
            // Duration() stores the absolute value, so setting -3 days keeps 3 days and the cutoff
            // computed in DeleteIncompleteMultipartUploadsAsync always lies in the past.
            _deleteIncompleteMultipartUploadsAfter = value.Duration();
        }
    }

    public override bool ExplicitlyCheckEntityType => true;

    public AmazonS3CompatibleDataConnector AmazonS3CompatibleDataConnector => _amazonS3CompatibleDataConnector;
    /// <summary>
    /// Null leaves RequestPayer unset on every request built below; Requester is sent only when the
    /// connector is flagged as requester-pays.
    /// </summary>
    public RequestPayer? RequestPayer => _amazonS3CompatibleDataConnector.RequesterPays ? Amazon.S3.RequestPayer.Requester : null;
    #endregion

    #region private methods

    /// <summary>
    /// Fails fast when the pool has flagged this session with a close request, so no operation
    /// starts on a client whose session is being retired; otherwise it returns the pooled client.
    /// </summary>
    private AmazonS3Client GetSession(FileTransferHandlerContext handlerContext)
    {
        if (handlerContext.Session.IsSessionCloseRequested)
        {
            throw new Exception(Strings.SessionPool_SessionRefreshRequested);
        }
        return handlerContext.Session.GetSession<AmazonS3Client>();
    }

    /// <summary>
    /// Pools sessions by connector id, auth version and bucket region name as the shard, so buckets
    /// in different regions get separate clients; a missing region maps to an empty shard string.
    /// The delegate builds a region-specific client when the pool opens a new session.
    /// </summary>
    public override Task<FileTransferSession> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
    {
        if (commandContext is not S3FileTransferCommandContext s3Ctx)
        {
            throw new ArgumentException(Strings.SessionPool_WrongCommandContextForHandlerError, nameof(commandContext));
        }
        return SessionPool.GetOrOpenSession(
            identity: AmazonS3CompatibleDataConnector.Id.ToString(StringResolver.Lookup(-1523347950)),
            version: AmazonS3CompatibleDataConnector.AuthVersion,
            shard: s3Ctx.BucketRegion?.SystemName ?? string.Empty,
            commandContext: commandContext,
            openSession: (context, ct) =>
        {
            // The pool hands the context back into the factory, so its type is checked again here
            // rather than relying on the outer check.
            if (context is not S3FileTransferCommandContext ctx)
            {
                throw new ArgumentException(Strings.SessionPool_WrongCommandContextForHandlerError, nameof(context));
            }
            AmazonS3Client client = AmazonConnectionBuilder.BuildClient(AmazonS3CompatibleDataConnector, ctx.BucketRegion, ct);
            // Building the client is synchronous, so the session is wrapped in an already
            // completed task.
            return Task.FromResult<FileTransferSession>(new S3FileTransferSession(client));
        }, token: cancellationToken);
    }

    /// <summary>
    /// Treats a folder as existing when at least one key starts with its prefix. This covers both
    /// real objects under it and a zero-length marker object created by CreateFolderAsync. The root
    /// delimiter always counts as existing without a request.
    /// </summary>
    private async Task<bool> BucketHasFolderWithPrefixAsync(AmazonS3Client session, string bucketName, string folderPrefix, CancellationToken cancellationToken)
    {
        if (IsDefaultFolder(folderPrefix))
        {
            return true;
        }

        try
        {
            var listRequest = new ListObjectsV2Request
            {
                MaxKeys = 1,
                Prefix = PrepareRemoteFolderPath(folderPrefix),
                BucketName = bucketName,
                RequestPayer = RequestPayer
            };

            var response = await session.ListObjectsV2Async(listRequest, cancellationToken);

            // With MaxKeys set to 1, KeyCount is either 0 or 1, so this costs a single small
            // listing whatever the folder size.
            return response.KeyCount != 0;
        }
        catch (Exception e)
        {
            // Forbidden gets its own permission message; every other failure goes through the
            // shared S3 error mapping with a hint to check list permissions.
            if (e is AmazonS3Exception s3e && s3e.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_Entity_NoPermission_AmazonS3);
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_Entity_Unknown + e.Message + Strings.FileTransferHandler_Entity_CheckListPermissions);
        }

    }

    /// <summary>
    /// Pages through ListObjectsV2 until the response is no longer truncated, collecting files from
    /// S3Objects and folders from CommonPrefixes according to the entityTypes flags. It returns the
    /// combined result for the requested path.
    /// </summary>
    public async Task<ListCloudFilesResult> ListFilesAsync(
        FileTransferHandlerContext handlerContext,
        BrowseEntityTypes entityTypes,
        string path,
        CancellationToken cancellationToken,
        bool listRecursively = false)
    {
        var handlerCtx = GetCommandContext(handlerContext);

        // The root delimiter becomes an empty prefix so the listing starts at the bucket root
        // instead of matching keys that begin with the delimiter.
        string nixBasedPrefix = path == NixBasedPathUtil.DELIMITER ? string.Empty : path;

        AmazonS3Client session = GetSession(handlerContext);

        ListObjectsV2Response? response = null;

        ListCloudFilesResult result = new();

        int totalEntityCount = 0;

        try
        {
            do
            {
                // Non-recursive listings send the delimiter so S3 groups deeper keys into
                // CommonPrefixes and only direct children come back as objects. Recursive listings
                // send none, so all descendant keys arrive as objects and no folders are reported.
                // The continuation token is null on the first pass and then taken from the
                // previous page.
                var listRequest = new ListObjectsV2Request
                {
                    MaxKeys = 100,
                    Delimiter = listRecursively ? null : Strings.S3_PathDelimiter,
                    Prefix = nixBasedPrefix,
                    BucketName = handlerCtx.BucketName,
                    RequestPayer = RequestPayer,
                    ContinuationToken = response?.NextContinuationToken
                };

                response = await session.ListObjectsV2Async(listRequest, cancellationToken);

                if ((entityTypes & BrowseEntityTypes.Files) == BrowseEntityTypes.Files)
                {
                    foreach (var entry in response.S3Objects ?? Enumerable.Empty<S3Object>())
                    {
                        // A zero-size key ending in the delimiter is a folder marker, such as the
                        // listed folder's own "a/" under prefix "a/", and is not reported as a
                        // file.
                        if (entry.Key.EndsWith(Strings.S3_PathDelimiter, StringComparison.Ordinal) && (entry.Size ?? 0) == 0)
                        {
                            continue;
                        }

                        result.Files.Add(ConvertToCloudFile(entry));
                    }
                }

                if ((entityTypes & BrowseEntityTypes.Folders) == BrowseEntityTypes.Folders)
                {
                    foreach (var folder in response.CommonPrefixes ?? Enumerable.Empty<string>())
                    {
                        result.Folders.Add(ConvertToCloudFolder(folder));
                    }
                }

                result.Path = path;
                // KeyCount comes from the raw response, so it counts keys filtered out above and
                // skipped marker objects too. An empty folder that has only its marker therefore
                // does not trigger the not-found error below.
                totalEntityCount += response.KeyCount ?? 0;

                // Cancellation is checked once per page, after that page's entries are added.
                cancellationToken.ThrowIfCancellationRequested();
            }
            while (response.IsTruncated == true);
        }
        catch (Exception e)
        {
            // Any exception from the paging loop, including the cancellation check, is converted
            // by the shared S3 error mapping.
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + path + Strings.FileTransferHandler_Entity_ErrorLoadingList + e.Message + Strings.FileTransferHandler_Entity_CheckListPermissions);
        }

        // A non-root prefix that matched nothing is reported as a missing folder; an empty root
        // returns an empty result.
        if (totalEntityCount == 0 && path != Strings.S3_PathDelimiter)
        {
            throw new ServerFileNotFoundException(path, Strings.FileTransferHandler_Entity_NoPermission + path + Strings.FileTransferHandler_Entity_DelimiterNotFound);
        }

        return result;
    }

    /// <summary>
    /// The display name is the last path segment from SplitPath, while Path and Id keep the full
    /// prefix exactly as S3 returned it.
    /// </summary>
    private CloudFolderInfo ConvertToCloudFolder(string folderPrefix)
    {
        var (_, name) = NixBasedPathUtil.SplitPath(folderPrefix);
        return new CloudFolderInfo
        {
            Name = name,
            IsHidden = false,
            Path = folderPrefix,
            Id = folderPrefix
        };
    }

    /// <summary>
    /// The object key serves as both Id and Path. A missing size becomes 0. For "reports/q1.csv"
    /// the name is "q1.csv", Extension is "csv" with the dot trimmed, and the ".csv" extension is
    /// passed to work out the name without it.
    /// </summary>
    private CloudFileInfo ConvertToCloudFile(S3Object s3Object)
    {
        var (_, name) = NixBasedPathUtil.SplitPath(s3Object.Key);
        CloudFileInfo cloudFile = new()
        {
            FileSizeBytes = s3Object.Size ?? 0,
            LastModified = ConvertToUtcTimestampBasedDateTime(s3Object.LastModified),
            Name = name,
            Id = s3Object.Key,
            Path = s3Object.Key,
            IsHidden = false,
            Extension = Path.GetExtension(name ?? string.Empty)?.TrimStart('.'),
            NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(name ?? string.Empty,
            Path.GetExtension(name ?? string.Empty))
        };
        return cloudFile;
    }

    /// <summary>
    /// According to https://github.com/aws/aws-sdk-net/issues/3396
    /// The conversion LastModified property has come from Linux system and has to
    /// be casted from UTC to local time zone to be human right
    /// </summary>
    /// <param name="lastModified"></param>
    /// <returns></returns>
    private static DateTime ConvertToUtcTimestampBasedDateTime(DateTime? lastModified)
    {
        // An absent timestamp becomes default(DateTime) with Unspecified kind and is not
        // converted.
        if (lastModified == null)
        {
            return default;
        }

        var dt = lastModified.Value;
        // Only Unspecified values are relabelled as UTC before the local conversion; values
        // already marked Utc convert directly and Local values are returned unchanged by
        // ToLocalTime.
        if (dt.Kind == DateTimeKind.Unspecified)
        {
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        }

        return dt.ToLocalTime();
    }
    #endregion

    #region IDownloadingFilesStreamAsync

    /// <summary>
    /// Opens the object as a stream through TransferUtility and copies it into the caller's stream.
    /// It returns the key's last segment as the file name, together with the byte count reported by
    /// the copy.
    /// </summary>
    public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext handlerContext, string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken)
    {
        S3FileTransferCommandContext handlerCtx = GetCommandContext(handlerContext);

        long? fileSize = default;
        AmazonS3Client session = GetSession(handlerContext);

        try
        {
            // Create TransferUtility for reliable download
            using var transferUtility = new TransferUtility(session);

            // Download the file
            var downloadRequest = new TransferUtilityOpenStreamRequest
            {
                BucketName = handlerCtx.BucketName,
                Key = remoteSourceFile,
                RequestPayer = RequestPayer
            };

            using var responseStream = await transferUtility.OpenStreamAsync(downloadRequest, cancellationToken);
            // The destination stream receives the data before the name check below runs.
            fileSize = await responseStream.CopyToStreamAsync(destinationStream, cancellationToken: cancellationToken);
            string fileName = NixBasedPathUtil.SplitPath(remoteSourceFile).Item2;
            // A name containing a character invalid for local files throws a plain Exception,
            // which the catch below passes to the shared S3 error mapping.
            if (fileName.IndexOfAny(_invalidFileNameChars) != -1)
            {
                throw new Exception(Strings.FileTransferHandler_FilenameContainsUnacceptableCharacters);
            }

            return Tuple.Create(fileName, fileSize);
        }
        catch (Exception e)
        {
            // A missing key becomes ServerFileNotFoundException and Forbidden a permission error;
            // any other failure is mapped generically.
            if (e is AmazonS3Exception s3e)
            {
                if (s3e.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new ServerFileNotFoundException(remoteSourceFile,
                    Strings.FileTransferHandler_Entity_NoPermission + remoteSourceFile + Strings.FileTransferHandler_NoSuchFile);
                }
                if (s3e.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + remoteSourceFile + Strings.FileTransferHandler_Entity_NoPermission_AmazonS3);
                }
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + remoteSourceFile + Strings.FileTransferHandler_Entity_Unknown);
        }
    }
    #endregion

    #region ICheckingRemoteFilesExisted

    /// <summary>
    /// File keys are normalized without a trailing separator, unlike folder paths below.
    /// </summary>
    public override string PrepareRemoteFilePath(string input)
    {
        return NixBasedPathUtil.PreparePath(input);
    }

    public override string PrepareRemoteFolderPath(string path)
    {
        // Folder paths get a trailing separator so they act as prefixes for the keys beneath them.
        return NixBasedPathUtil.PreparePath(path, addEndSeparator: true);
    }

    /// <summary>
    /// Slashes and backslashes are trimmed from both ends of the file name, so "\\report.csv/"
    /// becomes "report.csv", before it is appended to the normalized folder prefix. A blank file
    /// name is rejected up front.
    /// </summary>
    public override string PathCombine(string folder, string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException($"{nameof(fileName)} can't be null or empty", nameof(fileName));
        }

        fileName = fileName.Trim(new[] { '/', '\\' });
        var prefix = NixBasedPathUtil.PreparePath(folder, true, false, true);
        return prefix + fileName;
    }

    /// <summary>
    /// Null contexts raise ArgumentNullException, and contexts built for another handler type raise
    /// ArgumentException, before any S3 request is made.
    /// </summary>
    private static S3FileTransferCommandContext GetCommandContext(FileTransferHandlerContext? context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }
        if (context.CommandContextBase is not S3FileTransferCommandContext s3Ctx)
        {
            throw new ArgumentException(Strings.SessionPool_WrongCommandContextForHandlerError, nameof(context));
        }
        return s3Ctx;
    }

    /// <summary>
    /// Uses a metadata (HEAD) request so existence is checked without downloading content. Only a
    /// NotFound S3 status yields false; other S3 errors are mapped, and non-S3 exceptions propagate
    /// unchanged.
    /// </summary>
    public async Task<bool> IsRemoteFileExists(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
    {
        S3FileTransferCommandContext handlerCtx = GetCommandContext(handlerContext);
        AmazonS3Client session = GetSession(handlerContext);
        try
        {
            var objRequest = new GetObjectMetadataRequest
            {
                BucketName = handlerCtx.BucketName,
                Key = remoteFilePath,
                RequestPayer = RequestPayer
            };

            var res = await session.GetObjectMetadataAsync(objRequest, cancellationToken);
            return res != null;
        }
        catch (AmazonS3Exception e)
        {
            if (e.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + remoteFilePath + Strings.FileTransferHandler_TryingToCheckIfExists_AmazonS3);
        }
    }
    #endregion

    #region IUploadingFileAsStream

    /// <summary>
    /// Uploads the stream to the given key through TransferUtility, which may split large streams
    /// into multipart uploads. Interrupted multipart uploads are what the post-upload cleanup later
    /// aborts.
    /// </summary>
    public async Task UploadFileAsync(FileTransferHandlerContext handlerContext, Stream sourceStream, string destinationPath, CancellationToken cancellationToken, bool overwriteIfExists)
    {
        S3FileTransferCommandContext handlerCtx = GetCommandContext(handlerContext);
        AmazonS3Client session = GetSession(handlerContext);
        try
        {
            // Upload using TransferUtility
            using var transferUtility = new TransferUtility(session);

            await transferUtility.UploadAsync(new TransferUtilityUploadRequest
            {
                InputStream = sourceStream,
                Key = destinationPath,
                BucketName = handlerCtx.BucketName,
                RequestPayer = RequestPayer
            }, cancellationToken);
        }
        catch (Exception e)
        {
            if (e is AmazonS3Exception s3e)
            {
                if (s3e.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Forbidden gets the S3-specific permission message; all other failures fall
                    // through to the generic mapping below.
                    throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + destinationPath + Strings.FileTransferHandler_Entity_NoPermission_AmazonS3);
                }
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + destinationPath + Strings.FileTransferHandler_Entity_Unknown + e.Message + Strings.FileTransferHandler_Entity_CheckListPermissions);
        }
    }
    #endregion

    #region IDeleteAsyncFileSupported
    /// <summary>
    /// Deletes a single key. A NotFound status becomes ServerFileNotFoundException and Forbidden a
    /// permission error; everything else is mapped generically.
    /// </summary>
    public async Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
    {
        S3FileTransferCommandContext handlerCtx = GetCommandContext(handlerContext);
        AmazonS3Client session = GetSession(handlerContext);

        try
        {
            await session.DeleteObjectAsync(
                new DeleteObjectRequest()
                {
                    BucketName = handlerCtx.BucketName,
                    Key = remoteFilePath,
                    RequestPayer = RequestPayer,
                },
                cancellationToken);
        }
        catch (Exception e)
        {
            if (e is AmazonS3Exception s3e)
            {
                if (s3e.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new ServerFileNotFoundException(
                        serverFilePath: remoteFilePath,
                        message: Strings.FileTransferHandler_Entity_NoPermission + remoteFilePath + Strings.FileTransferHandler_DeleteFile_NoSuchFile);
                }
                if (s3e.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + remoteFilePath + Strings.FileTransferHandler_Entity_NoPermission_AmazonS3);
                }
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + remoteFilePath + Strings.FileTransferHandler_Entity_Unknown + e.Message);
        }
    }
    #endregion

    #region IUploadingEntireFolderAsync
    /// <summary>
    /// Uploads a local directory concurrently under the destination key prefix. The mask is passed
    /// as the .NET search pattern, for example "*.csv", and subfolders are included only when
    /// requested.
    /// </summary>
    public async Task UploadEntireFolderAsync(
        FileTransferHandlerContext handlerContext,
        string localFolder,
        bool includeSubFolders,
        string filesMask,
        string destinationPath,
        CancellationToken cancellationToken)
    {
        S3FileTransferCommandContext handlerCtx = GetCommandContext(handlerContext);
        AmazonS3Client session = GetSession(handlerContext);
        try
        {
            // The root delimiter is replaced by an empty key prefix so files land at the bucket
            // root rather than under keys starting with the delimiter.
            if (IsDefaultFolder(destinationPath))
            {
                destinationPath = string.Empty;
            }

            using var transferUtility = new TransferUtility(session);

            await transferUtility.UploadDirectoryAsync(new TransferUtilityUploadDirectoryRequest
            {
                BucketName = handlerCtx.BucketName,
                Directory = localFolder,
                KeyPrefix = destinationPath,
                UploadFilesConcurrently = true,
                RequestPayer = RequestPayer,
                SearchOption = includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly,
                SearchPattern = filesMask
            }, cancellationToken);
        }
        catch (Exception e)
        {
            if (e is AmazonS3Exception s3e)
            {
                if (s3e.StatusCode == HttpStatusCode.Forbidden)
                {
                    // The permission error is reported against the destination path, which is
                    // already empty when the root was requested.
                    throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + destinationPath + Strings.FileTransferHandler_UploadFile_NoPermission);
                }
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + destinationPath + Strings.FileTransferHandler_Entity_Unknown + e.Message);
        }
    }
    #endregion

    #region IDownloadingEntireFolderAsync

    /// <summary>
    /// Only the exact delimiter string counts as the root; an empty string or a doubled delimiter
    /// does not.
    /// </summary>
    private static bool IsDefaultFolder(string path)
    {
        return path == Strings.S3_PathDelimiter;
    }

    /// <summary>
    /// Refuses the bucket root, then checks that the prefix matches at least one key. This way a
    /// missing folder raises ServerFolderNotFoundException instead of producing an empty download,
    /// and only then is the whole prefix downloaded concurrently.
    /// </summary>
    public async Task DownloadEntireFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolerPath, string localFolder, CancellationToken cancellationToken)
    {
        S3FileTransferCommandContext handlerCtx = GetCommandContext(handlerContext);
        AmazonS3Client session = GetSession(handlerContext);
        string folderPrefix = remoteFolerPath;

        if (IsDefaultFolder(remoteFolerPath))
        {
            throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_FileIsNotADatasource + localFolder + StringResolver.Lookup(-1523404638));
        }

        // The existence check normalizes the path to folder form, while the download itself uses
        // the raw path as S3Directory.
        if (!await BucketHasFolderWithPrefixAsync(session, handlerCtx.BucketName, remoteFolerPath, cancellationToken))
        {
            throw new ServerFolderNotFoundException(remoteFolerPath, Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_FileIsNotADatasource + localFolder + Strings.FileTransferHandler_Entity_DownloadEntireDelimiterNotFound);
        }

        try
        {
            // Create TransferUtility for parallel download
            using var transferUtility = new TransferUtility(session);

            // Download using TransferUtility with concurrent file downloads
            await transferUtility.DownloadDirectoryAsync(new TransferUtilityDownloadDirectoryRequest
            {
                BucketName = handlerCtx.BucketName,
                S3Directory = folderPrefix,
                LocalDirectory = localFolder,
                DownloadFilesConcurrently = true,
                RequestPayer = RequestPayer,
            }, cancellationToken);
        }
        catch (Exception e)
        {
            // Order matters: any failure while the caller's token is cancelled is reported as
            // OperationCanceledException before status-based mapping is tried.
            switch (e)
            {
                case Exception _ when cancellationToken.IsCancellationRequested:
                    throw new OperationCanceledException(cancellationToken);

                case AmazonS3Exception s3e when s3e.StatusCode == HttpStatusCode.Forbidden:
                    throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_FileIsNotADatasource + localFolder + Strings.FileTransferHandler_DownloadFileFolder_NoPermissionToLocalPath);

                // AmazonS3Exception derives from AmazonServiceException, so non-Forbidden S3
                // errors also reach this case. Only an inner NotSupportedException, or an inner
                // cancellation not caused by the caller's token, gets the special message; the
                // rest break out to the generic mapping.
                case AmazonServiceException ase:
                    {
                        if (ase.InnerException != null
                            && (ase.InnerException is NotSupportedException || ase.InnerException is OperationCanceledException && !cancellationToken.IsCancellationRequested))
                        {
                            throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_FileIsNotADatasource + localFolder + Strings.FileTransferHandler_DownloadEntity_LocalToServerPreventFromCopy);
                        }
                        break;
                    }

                default:
                    break;
            }
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_FileIsNotADatasource + localFolder + Strings.FileTransferHandler_Entity_Unknown + e.Message);
        }
    }
    #endregion

    #region AWS resoults cleanups
    /// <summary>
    /// Asks STS for the identity of the connector's credentials; the returned ARN is compared with
    /// each multipart upload's initiator so the sweep only touches uploads this identity started.
    /// </summary>
    private static async Task<string> GetCurrentUserArn(AmazonS3CompatibleDataConnector dataConnector, CancellationToken cancellationToken)
    {
        try
        {
            using var amazonSecurityTokenServiceClient = AmazonConnectionBuilder.BuildAmazonSecurityTokenServiceClient(dataConnector);
            var identity = await amazonSecurityTokenServiceClient.GetCallerIdentityAsync(new GetCallerIdentityRequest(), cancellationToken);
            return identity.Arn;
        }
        catch (Exception e)
        {
            // Any STS failure is wrapped with the original exception as inner, which aborts the
            // sweep in the safe wrapper.
            throw new FileTransferException(Strings.FileTransferHandler_CantGetIdentityFromAWS, e);
        }
    }

    /// <summary>
    /// Runs on a background task that no caller awaits, so it is bounded by its own five-minute
    /// token and every exception is swallowed.
    /// </summary>
    private static async Task DeleteIncompleteMultipartUploadsAsyncSafe(S3ConnectionInfo state)
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            await DeleteIncompleteMultipartUploadsAsync(state, cts.Token);
        }
        catch (Exception) { }
        finally
        {
            //It's crucial to inform AWSS3Cleanups. If it's not done,
            //cleanups will be stuck for unpredictable amount of time
            try
            {
                // The cleanup key rebuilt here uses the same access key id and bucket that
                // DoPostUploadRoutine passed to CleanupStarted.
                AWSS3CleanupsHelper.CleanupExecuted(new AWSS3CleanupsHelper.AWSS3CleanupContext(state.GetConnector().AccessKeyId, state.GetBucketName()));
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Builds its own client for the bucket's resolved region instead of using a pooled session,
    /// because it runs after the upload's session may have been returned; the client is disposed
    /// when the sweep ends.
    /// </summary>
    private static async Task DeleteIncompleteMultipartUploadsAsync(S3ConnectionInfo state, CancellationToken cancellationToken)
    {
        using AmazonS3Client session =
                AmazonConnectionBuilder.BuildClient(state.GetConnector(),
                await AmazonConnectionBuilder.ResolveBucketRegionAsync(state.GetConnector(), state.GetBucketName(), cancellationToken),
                cancellationToken);
        // The cutoff is now minus the stored age; with the default seven days, only uploads
        // initiated more than seven days before the sweep qualify.
        DateTime deleteBefore = DateTime.Now.Add(state.GetTimeout().Negate());
        string identityArn = await GetCurrentUserArn(state.GetConnector(), cancellationToken);
        // An empty response has null key and upload-id markers, so the first listing request
        // starts at the beginning; later requests continue from the previous page's next markers.
        ListMultipartUploadsResponse uploadsResult = new ListMultipartUploadsResponse();
        do
        {
            uploadsResult = await session.ListMultipartUploadsAsync(MakeListMultipartUploadsRequest(uploadsResult, state.GetBucketName(), state.GetRequestPayer()), cancellationToken);

            var uploads = uploadsResult.MultipartUploads ?? Enumerable.Empty<MultipartUpload>();
            foreach (var upload in uploads)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Uploads that are too recent or were started by another identity are left
                    // untouched.
                    if (!(upload.Initiated < deleteBefore) || upload.Initiator.Id != identityArn)
                    {
                        continue;
                    }

                    // Aborting needs both the key and the upload id, because one key can have
                    // several pending uploads.
                    await session.AbortMultipartUploadAsync(MakeAbortMultipartUploadRequestByMultipartUpload(upload, state.GetBucketName(), state.GetRequestPayer()), cancellationToken);
                }
                catch (AmazonS3Exception e) when (e.ErrorCode == Strings.S3_ErrorCode_NoSuchUpload)
                {
                    //continue if some of multipart uploads were deleted manually
                    continue;
                }

            }

            cancellationToken.ThrowIfCancellationRequested();
        }
        while (uploadsResult.IsTruncated == true);
    }

    /// <summary>
    /// The sweep loop always passes a non-null response, so the null guard only protects other
    /// callers.
    /// </summary>
    private static ListMultipartUploadsRequest MakeListMultipartUploadsRequest(ListMultipartUploadsResponse? response, string bucket, RequestPayer? requestPayer)
    {
        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }
        var listMultipartUploadsRequest = new ListMultipartUploadsRequest
        {
            BucketName = bucket,
            KeyMarker = response.NextKeyMarker,
            UploadIdMarker = response.NextUploadIdMarker,
            MaxUploads = MULTIPART_UPLOADS_LISTING_PAGE_SIZE,
            RequestPayer = requestPayer,
        };
        return listMultipartUploadsRequest;
    }

    private static AbortMultipartUploadRequest MakeAbortMultipartUploadRequestByMultipartUpload(MultipartUpload upload, string bucket, RequestPayer? requestPayer)
    {
        if (upload == null)
        {
            throw new ArgumentNullException(nameof(upload));
        }
        var abortMultipartUploadRequest = new AbortMultipartUploadRequest
        {
            BucketName = bucket,
            Key = upload.Key,
            UploadId = upload.UploadId,
            RequestPayer = requestPayer
        };
        return abortMultipartUploadRequest;
    }
    #endregion

    #region IShouldDoPostUploadRoutineAsync

    /// <summary>
    /// Returns a completed task at once; when cleanup is enabled, the sweep runs in the background
    /// without delaying the upload caller.
    /// </summary>
    public Task DoPostUploadRoutine(FileTransferHandlerContext handlerContext, CancellationToken cancellationToken)
    {
        if (AmazonS3CompatibleDataConnector.DeleteIncompleteMultipartUploads)
        {
            var handlerCtx = GetCommandContext(handlerContext);
            string bucket = handlerCtx.BucketName;
            var dataKey = new AWSS3CleanupsHelper.AWSS3CleanupContext(
                AmazonS3CompatibleDataConnector.AccessKeyId,
                bucket);

            // The check before the lock is a cheap filter; the repeated check inside the shared
            // lock ensures that two concurrent callers cannot both mark and start a sweep for the
            // same access key and bucket.
            if (AWSS3CleanupsHelper.CanPerformCleanup(dataKey))
            {
                lock (AWSS3CleanupsHelper.Locker)
                {
                    if (AWSS3CleanupsHelper.CanPerformCleanup(dataKey))
                    {
                        // Marks the sweep as in progress before the task starts; the safe
                        // wrapper's finally block later reports completion for the same key.
                        AWSS3CleanupsHelper.CleanupStarted(dataKey);
                        try
                        {
                            var state = new S3ConnectionInfo(bucket, AmazonS3CompatibleDataConnector, DeleteIncompleteMultipartUploadsAfter);
                            // The task wraps the safe wrapper, so exceptions from the sweep itself
                            // never reach this method.
                            var deleteIncompleteMultipartUploadsTask = new Task(async () => await DeleteIncompleteMultipartUploadsAsyncSafe(state));
                            deleteIncompleteMultipartUploadsTask.Start();
                        }
                        catch (Exception)
                        {
                            //if something went wrong just skip; it's an optional thing anyway
                        }
                    }
                }
            }
        }

        return Task.CompletedTask;
    }
    #endregion

    #region ICreatingFolder
    /// <summary>
    /// Creates a folder by putting a zero-length object whose key ends in a separator.
    /// ListFilesAsync hides this marker from file listings, and BucketHasFolderWithPrefixAsync
    /// finds it when checking whether the folder exists.
    /// </summary>
    public async Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string newFolderPath, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(newFolderPath))
        {
            throw new ArgumentException("Folder path can't be empty");
        }
        var client = GetSession(handlerContext);
        var handlerCtx = GetCommandContext(handlerContext);
        var bucketName = handlerCtx.BucketName;
        // The trailing separator makes the marker key distinct from a file of the same name.
        string key = NixBasedPathUtil.PreparePath(newFolderPath, addEndSeparator: true);
        var putObjectRequest = new PutObjectRequest
        {
            BucketName = bucketName,
            Key = key,
            RequestPayer = RequestPayer
        };
        try
        {
            await client.PutObjectAsync(putObjectRequest, cancellationToken);
        }
        catch (Exception e)
        {
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + newFolderPath + Strings.FileTransferHandler_Entity_Unknown + e.Message);
        }
    }
    #endregion

    #region IDeletingFolder
    /// <summary>
    /// Deletes every key under the folder prefix, recursively since no delimiter is sent. It works
    /// listing page by listing page and issues batched DeleteObjects calls, so the folder's own
    /// marker object is removed along with the files under it.
    /// </summary>
    public async Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(remoteFolderPath))
        {
            throw new ArgumentException("Remote folder path can't be empty");
        }
        var client = GetSession(handlerContext);
        var handlerCtx = GetCommandContext(handlerContext);
        string bucket = handlerCtx.BucketName;

        string folderPrefix = PrepareRemoteFolderPath(remoteFolderPath);

        var listObjectsRequest = new ListObjectsV2Request
        {
            BucketName = bucket,
            Prefix = folderPrefix,
            RequestPayer = RequestPayer
        };
        ListObjectsV2Response listObjectsResponse;
        do
        {

            // Loop until all objects are deleted
            listObjectsResponse = await client.ListObjectsV2Async(listObjectsRequest, cancellationToken);

            // If the folder is empty, there's nothing to delete
            if (listObjectsRequest.ContinuationToken == null &&
                (listObjectsResponse.S3Objects == null || listObjectsResponse.S3Objects.Count == 0))
            {
                throw new ServerFolderNotFoundException(remoteFolderPath, Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_Entity_DeleteEntire_NotFound);
            }

            // Prepare the delete request
            var deleteObjectsRequest = new DeleteObjectsRequest()
            {
                BucketName = bucket,
                RequestPayer = RequestPayer
            };

            var objectsToDelete = listObjectsResponse.S3Objects ?? new List<S3Object>();
            // 1000 is the S3 limit on keys per DeleteObjects request.
            const int maxBatchSize = 1000;
            int currentIndex = 0;
            while (currentIndex < objectsToDelete.Count)
            {
                // Each batch replaces the request's key list; for example, 2500 listed objects
                // would be sent as batches of 1000, 1000 and 500.
                var objectsBatch = objectsToDelete.Skip(currentIndex).Take(maxBatchSize);
                deleteObjectsRequest.Objects = objectsBatch.Select(obj => new KeyVersion { Key = obj.Key }).ToList();

                if (deleteObjectsRequest.Objects.Count > 0)
                {
                    try
                    {
                        await client.DeleteObjectsAsync(deleteObjectsRequest, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        switch (e)
                        {
                            // Forbidden gets a folder-specific permission message; other S3 errors
                            // break out to the generic mapping below.
                            case AmazonS3Exception s3e:
                                {
                                    if (s3e.StatusCode == HttpStatusCode.Forbidden)
                                    {
                                        throw new FileTransferException(Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_DeleteEntireFolder_NoPermission);
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                        throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + folderPrefix + Strings.FileTransferHandler_Entity_Unknown + e.Message);
                    }
                }
                currentIndex += maxBatchSize;
            }

            // Update the continuation token for the next batch of objects
            listObjectsRequest.ContinuationToken = listObjectsResponse.NextContinuationToken;
        }
        while (listObjectsResponse.IsTruncated == true);
    }
    #endregion

    #region ICheckingRemoteFolderExisted
    /// <summary>
    /// Delegates to the prefix check, so the root delimiter always reports true and any folder with
    /// at least one key, marker or real, counts as existing.
    /// </summary>
    public Task<bool> IsRemoteFolderExists(FileTransferHandlerContext fileTransferHandlerContext, string remoteFolderPath, CancellationToken cancellationToken)
    {
        var client = GetSession(fileTransferHandlerContext);
        var ctx = GetCommandContext(fileTransferHandlerContext);
        var bucketName = ctx.BucketName;
        return BucketHasFolderWithPrefixAsync(client, bucketName, remoteFolderPath, cancellationToken);
    }
    #endregion

    #region ICopyingFiles
    /// <summary>
    /// Copies an object within the same bucket into the destination folder and keeps its file name.
    /// The destination key is the folder joined with the source's file name and normalized without
    /// a trailing separator.
    /// </summary>
    public async Task CopyFileAsync(FileTransferHandlerContext handlerContext, string filePath, string destinationFolderPath, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("Source file path is empty");
        }
        if (string.IsNullOrWhiteSpace(destinationFolderPath))
        {
            throw new ArgumentException("Source file path is empty");
        }

        string destinationPath = NixBasedPathUtil.PreparePath(
            NixBasedPathUtil.Combine(destinationFolderPath, NixBasedPathUtil.GetFileNameWithExtension(filePath)),
            addEndSeparator: false);

        var client = GetSession(handlerContext);

        var handlerCtx = GetCommandContext(handlerContext);
        var bucketName = handlerCtx.BucketName;

        var request = new CopyObjectRequest
        {
            SourceBucket = bucketName,
            SourceKey = filePath,
            DestinationBucket = bucketName,
            DestinationKey = destinationPath,
            RequestPayer = RequestPayer
        };
        try
        {
            await client.CopyObjectAsync(request, cancellationToken);
        }
        catch (Exception e)
        {
            throw AmazonServices.AmazonS3ErrorHandler.ToFileTransferException(e, Strings.FileTransferHandler_Entity_NoPermission + filePath + Strings.FileTransferHandler_Entity_Unknown + e.Message);
        }
    }

    #endregion
}
