/*
 * Runs S3 bucket, file and folder operations for one S3-compatible data connector by turning
 * command objects into calls on an S3FileTransferClient. The command methods share one path: build
 * a command context that fixes the bucket and its resolved region, resolve remote paths as text
 * and local paths against the project, then hand the work to a new S3FileTransferClient built from
 * the stored connector and session pool. Listing methods convert the client's results into Field
 * arrays through CloudFilesHelper. Connection checks and bucket listing skip the context and build
 * an SDK client directly through AmazonConnectionBuilder.
 */
using Amazon.S3.Model;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.DataDrivers.AmazonServices.Models;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Amazon.S3;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.AmazonServices;

/// <summary>
/// Provide S3 related actions.
/// </summary>
public class AmazonCommandDriver
{
    /// <summary>
    /// Supplies credentials, service URL and DefaultPartition (the fallback bucket) to every client
    /// and context this class creates.
    /// </summary>
    private readonly AmazonS3CompatibleDataConnector dataConnector;
    /// <summary>
    /// Passed unchanged to each S3FileTransferClient the command methods create.
    /// </summary>
    private readonly IFileSessionPool fileSessionPool;

    public AmazonCommandDriver(AmazonS3CompatibleDataConnector dataConnector, IFileSessionPool fileSessionPool)
    {
        // Only the connector is required here; the session pool is stored as given.
        this.dataConnector = dataConnector ?? throw new ArgumentNullException("dataConnector");
        this.fileSessionPool = fileSessionPool;
    }

    /// <summary>
    /// Gets all regions.
    /// </summary>
    public static IEnumerable<AmazonRegion> GetRegions()
    {
        // Maps each region the AWS SDK knows to its system name (the code used in requests) and
        // its human-readable display name.
        return Amazon.RegionEndpoint.EnumerableAllRegions.Select(a => new AmazonRegion(a.SystemName, a.DisplayName));
    }

    /// <summary>
    /// Rejects service URLs in the "s3-region.amazonaws.com" form and returns quietly for any other
    /// URL, including a null one, which is matched as an empty string.
    /// </summary>
    private void CheckCustomUrlScheme() {
        var r = new Regex(@"^https?://s3-([\w\-]+)\.amazonaws\.com");
        // Returning on no match means only URLs matching this pattern reach the throw below.
        if(!r.Match(dataConnector.ServiceUrl ?? string.Empty).Success) 
        {
            return; //no need to check
        }

        throw new Exception(@"For the S3 Service URL, proper url format is """+"https://{serviceName}.{serviceRegion}.amazonaws.com \"" +
            "Please update the connection string to use the listed format.");
    }

    /// <summary>
    /// Test connection function
    /// </summary>
    public async Task CheckConnection(CancellationToken cancellationToken, bool s3CompatibleMode = false)
    {
        // S3-compatible mode counts a connection as working only if the URL passes the scheme
        // check and at least one bucket is listed, so valid credentials with no buckets still
        // fail.
        if (s3CompatibleMode)
        {
            CheckCustomUrlScheme();
            var buckets = await this.ListBucketsAsync(cancellationToken);
            if (!buckets.Any())
            {
                throw new Exception("No S3 bucket is available.");
            }
        }
        else
        {
            // Outside compatible mode the check is left entirely to AmazonConnectionBuilder.
            await AmazonConnectionBuilder.TestConnection(
                dataConnector, cancellationToken);
        }
    }

    /// <summary>
    /// Lists the buckets asynchronous.
    /// </summary>
    public async Task<List<Bucket>> ListBucketsAsync(CancellationToken cancellationToken)
    {
        // The client is built with the default region rather than a bucket's region, since no
        // bucket is known yet, and is disposed when the method returns.
        using var client = AmazonConnectionBuilder.BuildClientWithDefaultRegion(dataConnector, cancellationToken);
        var response = await client.ListBucketsAsync(cancellationToken);
        // Only each bucket's name is carried over into the returned Bucket objects.
        return response.Buckets.Select(a => new Bucket(a.BucketName)).ToList();
    }

    /// <summary>
    /// Lists the files asynchronous.
    /// </summary>
    public async Task<Field[]> ListFilesAsync(
        AmazonCommandListFiles command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        // The context is built before anything else, so a missing bucket or a failed region lookup
        // throws before any listing starts.
        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);

        // Remote paths are resolved from the command's value using the action's module parameters
        // and first input.
        var folder = command.RemoteFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        var recursive = command.IncludeSubfolders;

        var cloudFiles = await s3Client.ListFilesAsync(contextFile, folder, cancellationToken, recursive);

        // With LegacyExtensionWithDot set, extensions are given a leading dot: "txt" becomes
        // ".txt", while ".csv" and an empty string are left as they are.
        if (command.LegacyExtensionWithDot)
        {
            // A null Files collection is treated as empty, so no files are adjusted.
            foreach (var cloudFileInfo in cloudFiles.Files ?? Enumerable.Empty<CloudFileInfo>())
            {
                // A null extension fails both tests and so becomes ".", because "." + null yields
                // ".".
                cloudFileInfo.Extension = cloudFileInfo.Extension?.StartsWith(".") == true || cloudFileInfo.Extension == string.Empty
                    ? cloudFileInfo.Extension
                    : "." + cloudFileInfo.Extension;
            }
        }

        // The command's Columns decide which fields of each file end up in the returned set.
        return CloudFilesHelper.ConvertCloudFilesListToFiledSet(cloudFiles, command.Columns, cancellationToken);
    }

    /// <summary>
    /// Lists the folders asynchronous.
    /// </summary>
    public async Task<Field[]> ListFoldersAsync(
        AmazonCommandListFolders command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var folder = command.RemoteFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);

        var response = await client.ListFoldersAsync(contextFile, folder, cancellationToken);

        // Folder results go through the folder-specific converter, shaped by the same Columns
        // setting as file listings.
        return CloudFilesHelper.ConvertCloudFoldersListToFiledSet(response, command.Columns, cancellationToken);
    }


    /// <summary>
    /// Downloads the file asynchronous.
    /// </summary>
    public async Task DownloadFileAsync(
        AmazonCommandDownloadFile command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var remoteFile = command.RemoteFilePath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        // Local paths go through GetAbsolutePathValue with the project, unlike remote paths, which
        // are plain text.
        var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
            project, command.Action.Module.Parameters, command.Action.FirstInput);

        // FileExistsOption is passed through, so the client decides what happens when the local
        // target already exists.
        await s3Client.DownloadFileAsync(
            contextFile, remoteFile, localFolder, command.FileExistsOption, cancellationToken);
    }

    /// <summary>
    /// Uploads the file asynchronous.
    /// </summary>
    public async Task UploadFileAsync(
        AmazonCommandUploadFile command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var remoteFolder = command.RemoteFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        var localFile = command.LocalFilePath.GetAbsolutePathValue(
            project, command.Action.Module.Parameters, command.Action.FirstInput);

        // The upload target is a remote folder, not a full object key, and FileExistsOption
        // governs any existing remote file.
        await s3Client.UploadFileAsync(contextFile, localFile, remoteFolder,
                command.FileExistsOption, false, cancellationToken);
    }

    /// <summary>
    /// Deletes the file asynchronous.
    /// </summary>
    public async Task DeleteFileAsync(
        AmazonCommandDeleteFile command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var remoteFile = command.RemoteFilePath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);

        // FileNotFoundOption is passed on, so a missing remote file is handled by the client
        // according to that option.
        await s3Client.DeleteFileAsync(contextFile, remoteFile, command.FileNotFoundOption, cancellationToken);
    }

    /// <summary>
    /// Downloads the entire folder asynchronous.
    /// </summary>
    public async Task DownloadFolderAsync(
        AmazonCommandDownloadFolder command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
            project, command.Action.Module.Parameters, command.Action.FirstInput);
        var remoteFolder = command.RemoteFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);

        await s3Client.DownloadFolderNativeAsync(
            contextFile, localFolder, remoteFolder, cancellationToken);
    }

    /// <summary>
    /// Uploads the entire folder asynchronous.
    /// </summary>
    public async Task UploadFolderAsync(
        AmazonCommandUploadFolder command, Project project, CancellationToken cancellationToken)
    {
        // This method goes straight to building the context without first checking its arguments.
        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
            project, command.Action.Module.Parameters, command.Action.FirstInput);
        var remoteFolder = command.RemoteFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        // The extension filter stays empty unless UseFileFilter is set, in which case
        // FileFilterCondition is passed on unchanged.
        var extensionFilter = string.Empty;

        if (command.UseFileFilter) 
        { 
            extensionFilter = command.FileFilterCondition;
        }

        // The argument order here is local folder, recursion flag, filter, then remote folder,
        // which is not the order DownloadFolderNativeAsync uses.
        await s3Client.UploadFolderNativeAsync(
            contextFile, localFolder, command.UploadSubfoldersRecursively, extensionFilter, remoteFolder, cancellationToken);
    }

    /// <summary>
    /// Deletes the entire folder asynchronous.
    /// </summary>
    public async Task DeleteFolderAsync(
        AmazonCommandDeleteFolder command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var s3Client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var remoteFolder = command.RemoteFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);

        // FolderNotFoundOption decides how a missing remote folder is handled.
        await s3Client.DeleteFolderAsync(contextFile, remoteFolder, command.FolderNotFoundOption, cancellationToken);
    }

    /// <summary>
    /// Creates the folder asynchronous.
    /// </summary>
    public async Task CreateFolderAsync(
        AmazonCommandCreateFolder command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var folderName = command.FolderName.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        var parentFolderPath = command.ParentFolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        // The new folder's path is the parent path and the folder name joined with
        // NixBasedPathUtil.Combine, so both values must already be resolved.
        var folderPath = NixBasedPathUtil.Combine(parentFolderPath, folderName);

        // FolderExistsOption decides what happens when that path already exists.
        await client.CreateFolderAsync(
            contextFile, folderPath, command.FolderExistsOption, cancellationToken);

    }

    /// <summary>
    /// Copies the folder asynchronous.
    /// </summary>
    public async Task CopyFolderAsync(AmazonCommandCopyFolder command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));
        if (project == null) throw new ArgumentNullException(nameof(project));

        var contextFile = await CreateCommandContextAsync(command, cancellationToken);
        var client = new S3FileTransferClient(dataConnector, fileSessionPool);
        var folderPath = command.FolderPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);
        var destinationPath = command.DestinationPath.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);

        // Source and destination are both remote paths in the same bucket, since one context
        // carries one bucket.
        await client.CopyFolderAsync(contextFile, folderPath, destinationPath, command.CopyFolderExistsOption, cancellationToken);
    }

    /// <summary>
    /// Create command context.
    /// </summary>
    private async Task<S3FileTransferCommandContext> CreateCommandContextAsync(
        AmazonS3CommandBase command, CancellationToken cancellationToken)
    {
        // The bucket typed on the command is resolved first but can be overridden by the
        // connector's default below.
        var bucket = command.Bucket.GetTextValue(
            command.Action.Module.Parameters, command.Action.FirstInput);

        // Asking for the default bucket while the connector has none configured is an error,
        // raised before any fallback is tried.
        if (command.UseDefaultBucket && string.IsNullOrWhiteSpace(dataConnector.DefaultPartition))
        {
            throw new InvalidOperationException("To use the default bucket defined in 'Data Connection', " +
                    "Default Bucket parameter cannot be empty.");
        }
        // The default is used when the command's bucket is blank or when UseDefaultBucket is set,
        // so it overrides a typed bucket: bucket "data" with UseDefaultBucket and default
        // "reports" gives "reports", and a blank bucket with default "reports" also gives
        // "reports".
        if (string.IsNullOrWhiteSpace(bucket) || command.UseDefaultBucket) {
            bucket = dataConnector.DefaultPartition;
        }
        // Reached when the command's bucket is blank and the connector has no default either.
        if (string.IsNullOrWhiteSpace(bucket))
        {
            throw new InvalidOperationException("Bucket name cannot be empty.");
        }

        // The bucket's region is looked up each time a context is created, and every command then
        // uses this context for its transfer.
        var contextRegion = await AmazonConnectionBuilder.ResolveBucketRegionAsync(
                dataConnector, bucket, cancellationToken);
        return new S3FileTransferCommandContext(bucket, contextRegion);
    }

    /// <summary>
    /// Create command context.
    /// </summary>
    public static async Task<S3FileTransferCommandContext> CreateCommandContextAsync(
        AmazonS3CompatibleDataConnector connector, string bucketName, CancellationToken cancellationToken)
    {
        // A blank bucket name falls back to the connector's default, which is passed to the region
        // lookup as it is, even if it is blank too.
        var bucket = string.IsNullOrWhiteSpace(bucketName)
            ? connector.DefaultPartition
            : bucketName;
        var contextRegion = await AmazonConnectionBuilder.ResolveBucketRegionAsync(
            connector, bucket, cancellationToken);

        // The connector's default is applied again here if the chosen bucket is null.
        return new S3FileTransferCommandContext((bucket ?? connector.DefaultPartition), contextRegion);
    }
}
