/*
 * Converts file lookup results, a set of folders each holding found files plus a HasMore flag,
 * between model and DTO. Both public methods walk the structure top-down: the result maps each
 * folder through the private ToModel or MapDirectory, and each folder maps its files through one
 * of two MapFile overloads chosen by argument type. Every level throws ArgumentNullException on a
 * null element, so a single null folder or file fails the whole conversion.
 */
using System;
using System.Linq;
using Morph.AgentContracts.RPCModels.FilesSearch;
using Morph.Server.BusinessLogic.Services.FilesLookup;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class FilesLookupResultDtoBuilder
    {
        
        #region  Deserialization
        
        public static FilesLookupResult ToModel(FilesLookupResultDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            // HasMore passes through unchanged; each folder DTO is mapped by the private ToModel
            // overload given as a method group.
            return new FilesLookupResult(
                dto.Values.Select(ToModel).ToArray(), 
                dto.HasMore
                );
        }
        
        /// <summary>
        /// Shares its name with the public ToModel but takes a folder DTO, so overload resolution
        /// picks it inside Select above.
        /// </summary>
        private static DirectoryFilesList ToModel(DirectoryFilesListDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            
            // The constructor takes folder details only; files are attached afterwards.
            var list = new DirectoryFilesList(
                dto.FolderName, 
                dto.FolderRelativePath, 
                dto.LastModifiedUtc, 
                dto.IsHidden
                );
            // The method group resolves to the MapFile overload taking a FoundFileEntityDto,
            // producing model files.
            list.AddMany(dto.Files.Select(MapFile));
            return list;
        }
        
        #endregion


        #region Serialization
        
        public static FilesLookupResultDto ToDto(FilesLookupResult lookupResult)
        {
            if (lookupResult == null)
            {
                throw new ArgumentNullException(nameof(lookupResult));
            }

            // Folders become an array in the same order as the model's Values.
            return new FilesLookupResultDto
            {
                Values = lookupResult.Values.Select(MapDirectory).ToArray(), 
                HasMore = lookupResult.HasMore
            };
        }
        
        private static DirectoryFilesListDto MapDirectory(DirectoryFilesList model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            
            return new DirectoryFilesListDto()
            {
                FolderName = model.FolderName,
                Files = model.GetFiles().Select(MapFile).ToArray(),
                FolderRelativePath = model.FolderRelativePath,
                LastModifiedUtc = model.LastModifiedUtc,
                IsHidden = model.IsHidden
            };
        }

        /// <summary>
        /// Overload for serialization; the other MapFile below reverses it, and both copy the same
        /// six fields.
        /// </summary>
        private static FoundFileEntityDto MapFile(FoundFileEntity model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            
            return new FoundFileEntityDto
            {
                Highlights = model.Highlights,
                FileExt = model.FileExt,
                FileName = model.FileName,
                FileSize = model.FileSize,
                LastModifiedUtc = model.LastModifiedUtc,
                IsHidden = model.IsHidden
            };
        }
        
        private static FoundFileEntity MapFile(FoundFileEntityDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            
            // Arguments are positional: name, extension, size, modified time, highlights, hidden
            // flag; this order must match the constructor.
            return new FoundFileEntity(
                dto.FileName,
                dto.FileExt,
                dto.FileSize,
                dto.LastModifiedUtc,
                dto.Highlights,
                dto.IsHidden
            );
        }
        
        #endregion
    }
}
