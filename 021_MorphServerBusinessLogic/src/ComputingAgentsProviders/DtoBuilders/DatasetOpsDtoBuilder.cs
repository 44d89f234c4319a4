/*
 * Translates dataset append and chart-dataset requests and results between business-logic models
 * and the RPC transfer objects sent to computing agents. Append requests go out through
 * ToAppendDatasetDto and come back through FromAppendDatasetRequestDto, with private helpers
 * mapping the append mode enum and the encryption descriptor in each direction. Chart dataset
 * requests and responses have their own pair of mappers, and append results reduce to their
 * warnings. Both enum mappings throw ArgumentOutOfRangeException for any value outside the three
 * known modes.
 */
using System;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.DatasetOps;
using Morph.CSContracts;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.DatasetOperations;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class DatasetOpsDtoBuilder
    {
        /// <summary>
        /// Both paths are copied as they are, while mode and encryption go through the helpers; an
        /// unknown mode or descriptor throws before any DTO is returned.
        /// </summary>
        public static DatasetAppendRequestDto ToAppendDatasetDto(DatasetAppendRequest request)
        {
            var dto = new DatasetAppendRequestDto()
            {
                TargetDsetFilePath = request.TargetDsetFilePath,
                AppendixDsetFilePath = request.AppendixDsetFilePath,
                AppendMode = ToEnumDto(request.AppendMode),
                EncryptionSettings = ToEncryptionModeDto(request.EncryptionModeDescriptor)
            };

            return dto;
        }

        /// <summary>
        /// The job id comes from the caller as a separate argument and is written only into the
        /// DTO.
        /// </summary>
        public static CreateChartDatasetRequestDto ToCreateChartDatasetRequestDto(BoardChartDatasetRequest request,
            Guid distributedJobId)
        {
            return new CreateChartDatasetRequestDto()
            {
                DistributedJobId = distributedJobId,
                DsetFilePath = request.DsetFilePath,
                UseCustomAnalysisView = request.UseCustomAnalysisView,
                CustomAnalysisView = request.CustomAnalysisView,
                ChartName = request.ChartName
            };
        }

        /// <summary>
        /// LastModified is a nullable offset time converted to its UTC DateTime, and null stays
        /// null; for example, 10:00 at +02:00 becomes 08:00 UTC. The stream is handed over without
        /// being read here.
        /// </summary>
        public static CreateChartDatasetResponseDto ToCreateChartDatasetResponseDto(BoardChartDatasetResult result)
        {
            return new CreateChartDatasetResponseDto()
            {
                FileName = result.FileName,
                ContentType = result.ContentType,
                ContentLength = result.ContentLength,
                LastModified = result.LastModified?.UtcDateTime,
                DatasetStream = result.DatasetStream
            };
        }

        private static DatasetAppendModeDto ToEnumDto(DatasetAppendMode requestAppendMode)
        {
            switch (requestAppendMode)
            {
                case DatasetAppendMode.Fail: return DatasetAppendModeDto.Fail;
                case DatasetAppendMode.IgnoreAndWarn: return DatasetAppendModeDto.IgnoreAndWarn;
                case DatasetAppendMode.AddNewColumns: return DatasetAppendModeDto.AddNewColumns;
                default: throw new ArgumentOutOfRangeException(nameof(requestAppendMode), requestAppendMode, null);
            }
        }

        /// <summary>
        /// Disabled yields a DTO with no password and no columns, Columns yields both, and Full
        /// yields only the password; FromEncryptionModeDto reads these shapes back.
        /// </summary>
        private static DatasetEncryptionSettingDto ToEncryptionModeDto(
            DatasetEncryptionDescriptor encryptionModeDescriptor)
        {
            switch (encryptionModeDescriptor)
            {
                case DatasetEncryptionDescriptor.Disabled:
                    return new DatasetEncryptionSettingDto();
                case DatasetEncryptionDescriptor.Columns c:
                    return new DatasetEncryptionSettingDto()
                    {
                        ColumnNames = c.ColumnNames,
                        EncryptionPassword = c.Password
                    };
                case DatasetEncryptionDescriptor.Full f:
                    return new DatasetEncryptionSettingDto()
                    {
                        EncryptionPassword = f.Password
                    };
                default:
                    throw new ArgumentOutOfRangeException(nameof(encryptionModeDescriptor), encryptionModeDescriptor,
                        null);
            }
        }

        /// <summary>
        /// Reverses ToAppendDatasetDto through the private From helpers, so a missing settings
        /// object becomes Disabled instead of failing.
        /// </summary>
        public static DatasetAppendRequest FromAppendDatasetRequestDto(DatasetAppendRequestDto dto)
        {
            var request = new DatasetAppendRequest()
            {
                TargetDsetFilePath = dto.TargetDsetFilePath,
                AppendixDsetFilePath = dto.AppendixDsetFilePath,
                AppendMode = FromEnumDto(dto.AppendMode),
                EncryptionModeDescriptor = FromEncryptionModeDto(dto.EncryptionSettings),
            };

            return request;
        }

        /// <summary>
        /// DistributedJobId in the DTO is not passed on; only the path, view flag, custom view and
        /// chart name reach the board request.
        /// </summary>
        public static BoardChartDatasetRequest FromCreateChartDatasetDto(CreateChartDatasetRequestDto dto)
        {
            return new BoardChartDatasetRequest(dto.DsetFilePath, dto.UseCustomAnalysisView, dto.CustomAnalysisView,
                dto.ChartName);
        }

        /// <summary>
        /// The password is checked first: null settings or an empty password give Disabled even
        /// when column names are present. With a password, a non-empty column list gives Columns,
        /// and a null or zero-length list gives Full. For example, columns ["A"] with a password
        /// give Columns, while columns [] with the same password give Full.
        /// </summary>
        private static DatasetEncryptionDescriptor FromEncryptionModeDto(DatasetEncryptionSettingDto dtoEncryptionMode)
        {
            if (dtoEncryptionMode == null || string.IsNullOrEmpty(dtoEncryptionMode.EncryptionPassword))
            {
                return new DatasetEncryptionDescriptor.Disabled();
            }

            if (dtoEncryptionMode.ColumnNames?.Length > 0)
            {
                return new DatasetEncryptionDescriptor.Columns(
                    dtoEncryptionMode.ColumnNames, dtoEncryptionMode.EncryptionPassword);
            }

            return new DatasetEncryptionDescriptor.Full(dtoEncryptionMode.EncryptionPassword);
        }

        /// <summary>
        /// Mirrors ToEnumDto; the match is by case name and not by numeric value, so the two enums
        /// may order their members differently.
        /// </summary>
        private static DatasetAppendMode FromEnumDto(DatasetAppendModeDto dtoAppendMode)
        {
            switch (dtoAppendMode)
            {
                case DatasetAppendModeDto.IgnoreAndWarn:
                    return DatasetAppendMode.IgnoreAndWarn;
                case DatasetAppendModeDto.Fail:
                    return DatasetAppendMode.Fail;
                case DatasetAppendModeDto.AddNewColumns:
                    return DatasetAppendMode.AddNewColumns;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dtoAppendMode), dtoAppendMode, null);
            }
        }

        /// <summary>
        /// Only the warnings are carried into the append result.
        /// </summary>
        public static DatasetAppendResult FromDatasetOperationResultDto(DatasetOperationResultDto dto)
        {
            return new DatasetAppendResult()
            {
                Warnings = dto.Warnings
            };
        }

        /// <summary>
        /// Each field maps one to one with ToCreateChartDatasetResponseDto, which fills
        /// LastModified as a UTC time.
        /// </summary>
        public static BoardChartDatasetResult FromCreateChartDatasetResultDto(CreateChartDatasetResponseDto dto)
        {
            return new BoardChartDatasetResult()
            {
                FileName = dto.FileName,
                ContentType = dto.ContentType,
                ContentLength = dto.ContentLength,
                LastModified = dto.LastModified,
                DatasetStream = dto.DatasetStream
            };
        }
    }
}
