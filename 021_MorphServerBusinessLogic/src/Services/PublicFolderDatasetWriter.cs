/*
 * Resolves where a dataset result lands in a space's public folder and writes it there.
 * ResolveWriteTargetAsync maps the folder through the space's computing agent file system and
 * fixes the file name and extension. WriteAsync then converts the result, stages it in a random
 * .tmp file in the same folder and moves it onto the destination.
 */
using System;
using System.IO;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Immutable write target for a dataset written into a public folder.
/// </summary>
public sealed record PublicFolderWriteTarget(
    IAgentFileSystem FileSystem,
    string FolderPhysicalPath,
    string PhysicalPath,
    string FileName,
    string RelativePath,
    ComputationResultConverter.OutputFormat Format)
{
    /// <summary>
    /// Whether the file at <see cref="PhysicalPath"/> exists on the agent filesystem.
    /// </summary>
    public Task<bool> ExistsAsync(CancellationToken token) =>
        FileSystem.FileExistsAsync(PhysicalPath, token);
}

/// <summary>
/// Thrown when the target file already exists and overwrite is disabled.
/// </summary>
public sealed class PublicFolderFileExistsException(string fileName)
    : Exception($"File '{fileName}' already exists.");

/// <summary>
/// Writes a dataset result into a public folder.
/// <see cref="ResolveWriteTargetAsync"/> resolves the target; <see cref="WriteAsync"/> writes
/// the converted result through a temporary file and moves it into place.
/// </summary>
public sealed class PublicFolderDatasetWriter(
    IComputingAgentResolvingService computingAgentResolvingService,
    IServerLogger serverLogger) : IPublicFolderDatasetWriter
{
    /// <summary>
    /// A folder that does not exist returns null, while a blank file name throws, so callers must
    /// handle the two cases separately.
    /// </summary>
    public async Task<PublicFolderWriteTarget?> ResolveWriteTargetAsync(
        IServerSpace space,
        string? folder,
        string fileName,
        ComputationResultConverter.OutputFormat format,
        CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(space);

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("File name is required.", nameof(fileName));
        }

        // A null folder is mapped as an empty string under the space's configured public folder.
        var fileSystem = computingAgentResolvingService.ResolveAgent(space).FileSystem;
        var folderPhysicalPath = await fileSystem.MapPathAsync(
            space.SpaceSettings.PublicFolder, folder ?? string.Empty, token);

        if (!await fileSystem.DirectoryExistsAsync(folderPhysicalPath, token))
        {
            return null;
        }

        var extension = format switch
        {
            ComputationResultConverter.OutputFormat.Excel => ".xlsx",
            ComputationResultConverter.OutputFormat.CSV => ".csv",
            ComputationResultConverter.OutputFormat.Tableau => ".hyper",
            ComputationResultConverter.OutputFormat.Qvd => ".qvd",
            _ => ".dset",
        };

        // The trimmed name is reduced to its file-name part by the agent file system before the
        // extension check.
        var name = await fileSystem.PathGetFileNameAsync(fileName.Trim(), token);

        // The comparison ignores case, so "Report.CSV" is kept for CSV output, "report" becomes
        // "report.csv", and "data.txt" becomes "data.txt.csv".
        if (!name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
        {
            name += extension;
        }

        // The relative path is joined with "/" from the caller's folder string, e.g. "out/" and
        // "x.csv" give "out/x.csv".
        var relativePath = string.IsNullOrEmpty(folder) ? name : folder.TrimEnd('/') + "/" + name;
        var physicalPath = await fileSystem.PathCombineAsync(folderPhysicalPath, name, token);

        return new PublicFolderWriteTarget(
            fileSystem,
            folderPhysicalPath,
            physicalPath,
            name,
            relativePath,
            format);
    }

    /// <summary>
    /// A failure while pushing the content leaves any existing destination untouched, because it is
    /// only deleted after the temporary file is complete.
    /// </summary>
    public async Task WriteAsync(
        PublicFolderWriteTarget target,
        IResultContainer source,
        string? filterBase64,
        bool overwrite,
        CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(source);

        var fileSystem = target.FileSystem;

        if (!overwrite && await target.ExistsAsync(token))
        {
            throw new PublicFolderFileExistsException(target.FileName);
        }

        using var converter = new ComputationResultConverter(source, target.Format, filterBase64);

        var contentStream = await converter.ConvertGetResultStream(token);
        // The dashless GUID name places the staging file beside the destination, so the final step
        // is a move within one folder.
        var tempPhysicalPath = await fileSystem.PathCombineAsync(
            target.FolderPhysicalPath,
            $"{Guid.NewGuid():N}.tmp",
            token);

        try
        {
            try
            {
                await fileSystem.PushFileCreateStream(tempPhysicalPath, contentStream, token);
            }
            finally
            {
                // The stream is released whether or not the push succeeded, but only when the
                // converter says the caller owns it.
                if (converter.CallerMustDisposeStream)
                {
                    await contentStream.DisposeAsync();
                }
            }

            // The destination may have appeared while the result was being written, so check
            // again before removing it.
            if (overwrite && await target.ExistsAsync(token))
            {
                // When overwrite is off nothing is deleted here, and any error from the move goes
                // to the catch block.
                await fileSystem.FileDeleteAsync(target.PhysicalPath, token);
            }

            await fileSystem.FileMoveAsync(tempPhysicalPath, target.PhysicalPath, token);
        }
        catch
        {
            // Cleanup uses no cancellation token, so the temporary file is still removed after a
            // cancelled write.
            await TryDeleteFileAsync(fileSystem, tempPhysicalPath);

            // If the destination now exists and overwrite is off, the original error is replaced
            // by the conflict exception, e.g. when another writer created the file during the
            // push.
            if (!overwrite && await target.ExistsAsync(CancellationToken.None))
            {
                throw new PublicFolderFileExistsException(target.FileName);
            }

            throw;
        }
    }

    /// <summary>
    /// Removes the destination file, if any; failures are only logged.
    /// </summary>
    public Task TryDeleteAsync(PublicFolderWriteTarget target)
    {
        ArgumentNullException.ThrowIfNull(target);
        return TryDeleteFileAsync(target.FileSystem, target.PhysicalPath);
    }

    /// <summary>
    /// A missing file is a no-op, and any exception is swallowed and logged as a warning when a
    /// logger is present.
    /// </summary>
    private async Task TryDeleteFileAsync(IAgentFileSystem fileSystem, string physicalPath)
    {
        try
        {
            if (await fileSystem.FileExistsAsync(physicalPath, CancellationToken.None))
            {
                await fileSystem.FileDeleteAsync(physicalPath, CancellationToken.None);
            }
        }
        catch (Exception ex)
        {
            serverLogger?.LogWarn($"Could not delete '{physicalPath}': {ex.Message}");
        }
    }
}
