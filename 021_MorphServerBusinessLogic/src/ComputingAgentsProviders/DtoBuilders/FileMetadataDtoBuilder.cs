/*
 * Captures a file's existence, name, size, attributes and timestamps into a FileMetadataDto,
 * reading through IFileInfo so the source can be a real or substituted file system.
 */
using System.IO;
using System.IO.Abstractions;
using Morph.AgentContracts.RPCModels;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    /// <summary>
    /// Builds the DTO used for transferring metadata for a particular file.
    /// </summary>
    public static class FileMetadataDtoBuilder
    {
        public static FileMetadataDto BuildFileMetadataDto(IFileInfo fileInfo)
        {
            var xdto = new FileMetadataDto
            {
                FileExists = fileInfo.Exists,
                FileName = fileInfo.Name,
                FullName = fileInfo.FullName,
            };

            // Details are read only when the file exists; on a real System.IO file, reading Length
            // of a missing file throws FileNotFoundException.
            if (xdto.FileExists)
            {
                xdto.FileSize = fileInfo.Length;
                xdto.IsReadOnly = fileInfo.IsReadOnly;
                // Hidden comes from the attribute bit mask, while read-only uses the IsReadOnly
                // property.
                xdto.IsHidden = (fileInfo.Attributes & FileAttributes.Hidden) != 0;
                xdto.CreationTimeUtc = fileInfo.CreationTimeUtc;
                xdto.LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                xdto.LastAccessTimeUtc = fileInfo.LastAccessTimeUtc;
            }

            return xdto;
        }
    }
}
