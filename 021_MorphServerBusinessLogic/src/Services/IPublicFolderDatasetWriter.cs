using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Writes a dataset export into a public folder at a resolved destination filename.
/// </summary>
/// <remarks>
/// The write is split into two phases:
/// 1. <seealso cref="ResolveWriteTargetAsync"/> resolves the destination before any byte lands there.
/// 2. <seealso cref="WriteAsync"/> streams the source bytes into the resolved target.
/// </remarks>
public interface IPublicFolderDatasetWriter
{
    /// <summary>
    /// Resolves the destination for the given folder, file name and format.
    /// Returns a <seealso cref="PublicFolderWriteTarget"/> describing the destination.
    /// </summary>
    Task<PublicFolderWriteTarget> ResolveWriteTargetAsync(
        IServerSpace space,
        string folder,
        string fileName,
        ComputationResultConverter.OutputFormat format,
        CancellationToken token);

    /// <summary>
    /// Streams the source bytes into the resolved destination, optionally filtered by
    /// <paramref name="filterBase64"/>.
    /// </summary>
    Task WriteAsync(
        PublicFolderWriteTarget target,
        IResultContainer source,
        string? filterBase64,
        bool overwrite,
        CancellationToken token);

    /// <summary>
    /// Best-effort delete of the given write target.
    /// </summary>
    Task TryDeleteAsync(PublicFolderWriteTarget target);
}
