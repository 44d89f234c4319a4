/*
 * Builds the FileManagerSessionContext for a space's file manager from the server space and the
 * request's common parameters. The session key is derived from the tab id, the connector name and
 * the partition name.
 */
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.Dto.V1.FileManager;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FileManagerDtoMapper
    {
        /// <summary>
        /// Assembles FileManagerSessionContext from server space and the DTO
        /// </summary>
        public static FileManagerSessionContext ToFileManagerSessionContext(FSLogic.Models.IServerSpace serverSpace, CommonParametersDto commonParametersDto)
        {
            ArgumentNullException.ThrowIfNull(serverSpace, nameof(serverSpace));
            ArgumentNullException.ThrowIfNull(commonParametersDto, nameof(commonParametersDto));

            // TabId is nullable in the DTO but required here, because the session key is built
            // from its value; ConnectorName and PartitionName are passed on without any check.
            if (commonParametersDto.TabId == null) throw new ArgumentException("TabId is required", nameof(commonParametersDto));

            return new FileManagerSessionContext(serverSpace, FileManagerSessionKey.ForSpaceFileManager(commonParametersDto.TabId.Value, commonParametersDto.ConnectorName, commonParametersDto.PartitionName));
        }
    }
}
