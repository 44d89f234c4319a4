using System;
using System.Linq;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
/// Builds the <see cref="DirectoryBrowseResultDto"/> object that represents directory browse results.
/// </summary>
public static class DirectoryBrowseResultDtoBuilder
{
    /// <summary>
    /// Builds the entire DTO from a model (i.e. from the model that has been collected from a local file system).
    /// </summary>
    public static DirectoryBrowseResultDto ToDto(DirectoryBrowseResult directoryBrowseResult)
    {
        if (directoryBrowseResult == null)
        {
            throw new ArgumentNullException(nameof(directoryBrowseResult));
        }

        // Both lists are built eagerly with ToList, so the DTO carries finished lists rather than
        // deferred queries over the model. A null Files or Folders makes Select throw
        // ArgumentNullException.
        return new DirectoryBrowseResultDto
        {
            IsCurrentFolderHidden = directoryBrowseResult.IsCurrentFolderHidden,
            Files = directoryBrowseResult.Files.Select(x => new FileItemDto
            {
                LastWriteTimeUtc = x.LastWriteTimeUtc,
                Length = x.Length,
                Name = x.Name,
                Extension = x.Extension,
                IsHidden = x.IsHidden,
                LastAccessTimeUtc = x.LastAccessTimeUtc,
            }).ToList(),
            Folders = directoryBrowseResult.Folders.Select(x => new FolderItemDto
            {
                LastAccessTimeUtc = x.LastAccessTimeUtc,
                Name = x.Name,
                IsHidden = x.IsHidden,
                LastWriteTimeUtc = x.LastWriteTimeUtc,
            }).ToList()
        };
    }


    /// <summary>
    /// Builds the model back from a DTO received over the remote link.
    /// </summary>
    public static DirectoryBrowseResult ToModel(DirectoryBrowseResultDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // The item constructors take their values by position: access time comes before write
        // time. Keep this order in step with the constructors, since swapped timestamps would go
        // unnoticed.
        return new DirectoryBrowseResult
        {
            IsCurrentFolderHidden = dto.IsCurrentFolderHidden,
            Files = dto.Files.Select(x => new FileItem(
                x.Name, 
                x.Extension, 
                x.LastAccessTimeUtc, 
                x.LastWriteTimeUtc, 
                x.Length, 
                x.IsHidden)
            ).ToList(),
            Folders = dto.Folders.Select(x => new FolderItem(
                x.Name, 
                x.LastAccessTimeUtc, 
                x.LastWriteTimeUtc, 
                x.IsHidden)
            ).ToList()
        };
    }
}
