/*
 * Maps file-manager models to V1 DTOs: connector metadata and partitions for listings, and a
 * folder browse result. The browse result carries capabilities, the navigation chain, folders and
 * files. The capabilities are turned into names through a fixed map. The partition mapping is
 * shared by the connector and partition list builders, and the browse conversion keeps the input
 * order of every sequence.
 */
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.FileManager;
using Morph.Server.Dto.V1.Spaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    /// <summary>
    /// All members are stateless; the only shared data is the read-only capability map.
    /// </summary>
    public static class FileManagerDtoBuilder
    {
        /// <summary>
        /// Maps each known capability to the name sent to the client (the names of the enum members).
        /// </summary>
        static readonly Dictionary<FileManagerKnownCapability, string> _capabilitiesMap = new Dictionary<FileManagerKnownCapability, string>
        {
            { FileManagerKnownCapability.DownloadFiles, "DownloadFiles" },
            { FileManagerKnownCapability.DownloadFilesViaStream, "DownloadFilesViaStream" },
            { FileManagerKnownCapability.UploadFile, "UploadFile" },
            { FileManagerKnownCapability.UploadFileViaStream, "UploadFileViaStream" },
            { FileManagerKnownCapability.RenameFile, "RenameFile" },
            { FileManagerKnownCapability.DeleteFile, "DeleteFile" },
            { FileManagerKnownCapability.MoveFile, "MoveFile" },
            { FileManagerKnownCapability.ListFiles, "ListFiles" },
            { FileManagerKnownCapability.ListFolders, "ListFolders" },
            { FileManagerKnownCapability.ListFilesAndFolders, "ListFilesAndFolders" },
            { FileManagerKnownCapability.CheckIsRemoteFileExists, "CheckIsRemoteFileExists" },
            { FileManagerKnownCapability.CreateFolder, "CreateFolder" },
            { FileManagerKnownCapability.RenameFolder, "RenameFolder" },
            { FileManagerKnownCapability.DeleteFolder, "DeleteFolder" },
            { FileManagerKnownCapability.MoveFolder, "MoveFolder" },
            { FileManagerKnownCapability.CopyFolder, "CopyFolder" },
            { FileManagerKnownCapability.CheckIsRemoteFolderExists, "CheckIsRemoteFolderExists" },
            { FileManagerKnownCapability.RunCustomSql, "RunCustomSql" },
            { FileManagerKnownCapability.CanBeOpenedInExplorer, "CanBeOpenedInExplorer" },
            { FileManagerKnownCapability.CanNavigateDirectoryStructure, "CanNavigateDirectoryStructure" },
            { FileManagerKnownCapability.ZipFiles, "ZipFiles" },
            { FileManagerKnownCapability.ZipFolder, "ZipFolder" },
            { FileManagerKnownCapability.UnzipFile, "UnzipFile" },
            { FileManagerKnownCapability.CopyFolderMatching, "CopyFolderMatching" },
            { FileManagerKnownCapability.CopyListOfFilesMatching, "CopyListOfFilesMatching" },
        };

        /// <summary>
        /// Only codes present in _capabilitiesMap are accepted. An unknown code throws
        /// ArgumentOutOfRangeException, which aborts the whole browse response rather than dropping
        /// that capability, so any new FileManagerKnownCapability needs a map entry.
        /// </summary>
        static string ConvertCapability(FileManagerCapability capability)
        {
            if (_capabilitiesMap.TryGetValue(capability.CapabilityCode, out var mappedValue))
            {
                return mappedValue;
            }
            throw new ArgumentOutOfRangeException(nameof(capability));
        }

        /// <summary>
        /// Returns dtos for connector info
        /// </summary>
        public static ConnectorsListItemDto ToConnectorsListItemDto(FileManagerConnectorMetadata connectorMetadata)
        {
            // When the default partition equals Partition.None, the DTO gets null instead of a
            // partition, so clients see no default at all rather than a placeholder partition.
            return new ConnectorsListItemDto(
                connectorMetadata.ConnectorName,
                connectorMetadata.HasPartitions,
                connectorMetadata.PartitionDisplayName,
                connectorMetadata.DefaultPartition != Partition.None ? ToPartitionDto(connectorMetadata.DefaultPartition) : null
                );
        }

        public static ConnectorsListDto ToConnectorsListDto(ICollection<FileManagerConnectorMetadata> connectors)
        {
            // A null collection is rejected; an empty one gives an empty Connectors array.
            if (connectors == null) throw new ArgumentNullException(nameof(connectors));
            return new ConnectorsListDto
            {
                Connectors = connectors.Select(c => ToConnectorsListItemDto(c)).ToArray()
            };
        }

        /// <summary>
        /// Carries over only the partition's name and display name.
        /// </summary>
        public static PartitionDto ToPartitionDto(Partition partition)
        {
            return new PartitionDto(
                partition.Name,
                partition.DisplayName
                );
        }

        public static PartitionsListDto ToPartitionsListDto(ICollection<Partition> partitions)
        {
            // A null collection is rejected; an empty one gives an empty Partitions array.
            if (partitions == null) throw new ArgumentNullException(nameof(partitions));
            return new PartitionsListDto
            {
                Partitions = partitions.Select(c => ToPartitionDto(c)).ToArray()
            };
        }

        /// <summary>
        /// Capabilities are returned as an array, while the navigation chain, folders and files are
        /// returned as lists, each in input order.
        /// </summary>
        public static BrowseFolderResponseDto ToBrowseFolderResponseDto(this FileManagerBrowseResult result)
        {
            SpaceFolderItemDto convertCloudFolderInfo(DataDrivers.FileTransfer.Models.CloudFolderInfo folderInfo)
            {
                return new SpaceFolderItemDto
                {
                    Name = folderInfo.Name,
                    LastModified = folderInfo.LastModified,
                    IsHidden = folderInfo.IsHidden,
                };
            }

            SpaceFileItemDto convertCloudFileInfo(DataDrivers.FileTransfer.Models.CloudFileInfo fileInfo)
            {
                // Files carry LastModified as it is, plus LastModifiedTimestamp, which
                // DateTimeUtil computes in milliseconds from LastModified after ToUniversalTime.
                return new SpaceFileItemDto
                {
                    Name = fileInfo.Name,
                    Extension = fileInfo.Extension,
                    FileSizeBytes = fileInfo.FileSizeBytes,
                    LastModified = fileInfo.LastModified,
                    LastModifiedTimestamp = DateTimeUtil.ToUnixTimestampMilliseconds(fileInfo.LastModified.ToUniversalTime()),
                    IsHidden = fileInfo.IsHidden,
                };
            }

            // Each navigation step keeps its folder name and full path, so a client can jump
            // straight to any ancestor.
            SpaceNavigationItem convertSpaceNavigationItem(NavigationChainItem item)
            {
                return new SpaceNavigationItem
                {
                    Name = item.FolderName,
                    Path = item.FolderPath,
                };
            }

            return new BrowseFolderResponseDto
            {
                SpaceName = result.SpaceName,
                Capabilities = result.Capabilities.Select(ConvertCapability).ToArray(),
                NavigationChain = result.NavigationChain.Select(convertSpaceNavigationItem).ToList(),
                Folders = result.Folders.Select(convertCloudFolderInfo).ToList(),
                Files = result.Files.Select(convertCloudFileInfo).ToList(),
            };
        }
    }
}
