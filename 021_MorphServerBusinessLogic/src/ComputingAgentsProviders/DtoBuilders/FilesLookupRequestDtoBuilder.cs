/*
 * Maps a file lookup request to its DTO for sending and back. ToDto needs both the request and a
 * paging configuration, converting the latter through PagingConfigurationDtoBuilder; ToModel
 * builds the request from the DTO's lookup fields only, so the paging carried by the DTO does not
 * reach the returned FilesLookupRequest.
 */
using System;
using Morph.AgentContracts.RPCModels.FilesSearch;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.FilesLookup;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class FilesLookupRequestDtoBuilder
{
    public static FilesLookupRequestDto ToDto(FilesLookupRequest filesLookupRequest, PagingConfiguration pagingConfiguration)
    {
        if (filesLookupRequest == null)
        {
            throw new ArgumentNullException(nameof(filesLookupRequest));
        }

        // Paging is required on the way out; a null configuration throws before any DTO is built.
        if (pagingConfiguration == null)
        {
            throw new ArgumentNullException(nameof(pagingConfiguration));
        }
        
        return new FilesLookupRequestDto()
        {
            LookupTerm = filesLookupRequest.LookupTerm,
            BaseFolderPath = filesLookupRequest.BaseFolderPath,
            IncludedFileExtensions = filesLookupRequest.IncludedFileExtensions,
            LookupFolderPath = filesLookupRequest.LookupFolderPath,
            IncludeHidden = filesLookupRequest.IncludeHidden,
            Paging = PagingConfigurationDtoBuilder.ToDto(pagingConfiguration)
        };
    }
    
    /// <summary>
    /// No null check: a null DTO throws NullReferenceException when its first field is read.
    /// </summary>
    public static FilesLookupRequest ToModel(FilesLookupRequestDto dto)
    {
        // Arguments are positional: base folder, lookup folder, term, extensions, hidden flag;
        // this order must match the constructor, not the DTO property order.
        return new FilesLookupRequest(
            dto.BaseFolderPath, 
            dto.LookupFolderPath, 
            dto.LookupTerm, 
            dto.IncludedFileExtensions, 
            dto.IncludeHidden
            );
    }
}
