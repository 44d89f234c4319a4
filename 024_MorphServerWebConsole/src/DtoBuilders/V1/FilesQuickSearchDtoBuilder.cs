/*
 * Turns a files lookup result into the quick-search response DTO: ToDto maps each folder entry
 * through ComposeFolder, which in turn maps that folder's files through ComposeFile, and passes
 * the HasMore flag through unchanged. Folder and file order follow the order of the lookup result.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.Dto.V1.Spaces;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FilesQuickSearchDtoBuilder
    {
        public static FilesQuickSearchResponseDto ToDto(FilesLookupResult filesLookupResult)
        {
            if (filesLookupResult == null) throw new ArgumentNullException("filesLookupResult");

            // ToArray runs the nested folder and file mapping at once, so a null folder or file
            // entry throws ArgumentNullException from inside this call rather than later, when the
            // response is serialized.
            return new FilesQuickSearchResponseDto(filesLookupResult.Values.Select(ComposeFolder).ToArray(), filesLookupResult.HasMore);
        }

        private static FoundSpaceFolderItemDto ComposeFolder(DirectoryFilesList directoryFilesList)
        {
            if (directoryFilesList == null) throw new ArgumentNullException("directoryFilesList");
            var files = directoryFilesList.GetFiles().Select(ComposeFile).ToArray();

            return new FoundSpaceFolderItemDto(directoryFilesList.FolderName, directoryFilesList.FolderRelativePath, directoryFilesList.LastModifiedUtc, files, directoryFilesList.IsHidden);
        }

        private static FoundSpaceFileItemDto ComposeFile(FoundFileEntity foundFileEntity)
        {
            if (foundFileEntity == null) throw new ArgumentNullException("foundFileEntity");

            return new FoundSpaceFileItemDto(foundFileEntity.FileName, foundFileEntity.FileExt, foundFileEntity.FileSize,
                                                foundFileEntity.LastModifiedUtc, foundFileEntity.Highlights, foundFileEntity.IsHidden);
        }
    }
}
