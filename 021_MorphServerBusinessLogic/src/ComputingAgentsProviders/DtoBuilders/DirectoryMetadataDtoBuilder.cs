/*
 * Converts directory information into a metadata DTO and back into a RemoteDirectoryInfo model.
 * BuildDirectoryMetadataDto reads an IDirectoryInfo from the System.IO.Abstractions layer, so it
 * works the same against the real disk or a substituted file system, and ToModel copies every DTO
 * field one to one on the receiving side.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    /// <summary>
    /// Builds the folder metadata DTO that is returned by the remote run-environment to its client-side. 
    /// </summary>
    public static class DirectoryMetadataDtoBuilder
    {
        public static DirectoryMetadataDto BuildDirectoryMetadataDto(IDirectoryInfo directoryInfoBase)
        {
            var xdto = new DirectoryMetadataDto
            {
                Exists = directoryInfoBase.Exists,
                Name = directoryInfoBase.Name,
                FullName = directoryInfoBase.FullName,
            };

            // Attributes and timestamps are read only for an existing directory; for a missing one
            // they keep the DTO defaults, so Exists is the flag a reader must check before
            // trusting the rest.
            if (xdto.Exists)
            {
                // Attributes is a flag set, so masking tests one bit whatever else is set; for
                // ReadOnly|Hidden both this line and the next give true.
                xdto.IsReadOnly = (directoryInfoBase.Attributes & FileAttributes.ReadOnly) != 0;
                xdto.IsHidden = (directoryInfoBase.Attributes & FileAttributes.Hidden) != 0;
                xdto.CreationTimeUtc = directoryInfoBase.CreationTimeUtc;
                xdto.LastWriteTimeUtc = directoryInfoBase.LastWriteTimeUtc;
                xdto.LastAccessTimeUtc = directoryInfoBase.LastAccessTimeUtc;
            }

            return xdto;
        }

        /// <summary>
        /// Rejects a null DTO with ArgumentNullException instead of returning an empty model.
        /// </summary>
        public static RemoteDirectoryInfo ToModel(DirectoryMetadataDto metadataDto)
        {
            if (metadataDto == null)
            {
                throw new ArgumentNullException(nameof(metadataDto));
            }

            return new RemoteDirectoryInfo()
            {
                Exists = metadataDto.Exists,
                Name = metadataDto.Name,
                FullName = metadataDto.FullName,
                IsReadOnly = metadataDto.IsReadOnly,
                IsHidden = metadataDto.IsHidden,
                CreationTimeUtc = metadataDto.CreationTimeUtc,
                LastAccessTimeUtc = metadataDto.LastAccessTimeUtc,
                LastWriteTimeUtc = metadataDto.LastWriteTimeUtc
            };
        }
    }
}
