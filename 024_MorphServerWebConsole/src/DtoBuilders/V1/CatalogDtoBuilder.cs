/*
 * Converts catalog entities and their parts between business-logic models and the web API's DTOs,
 * in both directions. Going out, ToDto builds the full entity DTO. It picks the result fields by
 * the runtime type of the entity's result detail, shortens computed metric and state errors to a
 * summary, and turns enums into their names. Coming in, FromDto rebuilds an entity by parsing
 * those names back, and throws on codes it doesn't know. Editing goes through a patch DTO:
 * ToPatchDto exposes the editable subset and ApplyPatchToEntity writes it back in place, recording
 * problems in a ModelStateDictionary instead of throwing. The connector path and connector name
 * live on the result detail, while the partition name lives separately in entity.Configuration as
 * a ConnectorPartitionConfiguration, so every direction reads or writes both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.Catalog;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using static Morph.Server.BusinessLogic.Services.ComputationServices.CatalogItemHelper;
using CatalogDatabaseQueryDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogDatabaseQueryDto;
using CatalogEvaluateItemParameterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogEvaluateItemParameterDto;
using CatalogMetricDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogMetricDto;
using CatalogMetricFormatDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogMetricFormatDto;
using CatalogMetricThresholdDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogMetricThresholdDto;
using CatalogMetricZoneDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogMetricZoneDto;
using CatalogRelatedEntityDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogRelatedEntityDto;
using CatalogSearchHitDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogSearchHitDto;
using PowerBiAssetDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.PowerBiAssetDto;
using PowerBiAssetFilterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.PowerBiAssetFilterDto;
using TableauAssetDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.TableauAssetDto;
using TableauAssetFilterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.TableauAssetFilterDto;


namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static partial class CatalogDtoBuilder
    {
        /// <summary>
        /// Builds the full API view of an entity. A null relatedEntities gives a null RelatedItems,
        /// but a null id list gives an empty RelatedEntities array. A null moduleInfo gives a null
        /// ModuleInfo. Configuration is serialized with Save() and read back by
        /// CatalogEntityConfiguration.Parse in FromDto. Certification and Options are dereferenced
        /// by the helpers below, so they must be non-null. Result comes from ToResultDetailDto,
        /// which throws for result detail types it has no case for.
        /// </summary>
        public static CatalogEntityDto ToDto(CatalogEntity entity, CatalogEntity[] relatedEntities = null, MorphProjectModuleInfoCollection moduleInfo = null)
        {
            var entityDto = new CatalogEntityDto
            {
                Id = entity.Id,
                ParentId = entity.ParentId,
                FullPath = entity.FullPath,
                Certification = ToDto(entity.Certification),
                Icon = entity.Icon,
                Metadata = entity.Metadata?.Select(ToDto).ToArray(),
                Commands = entity.Commands?.Select(ToCommandItemDto).ToArray(),
                Tags = entity.Tags,
                ParameterNames = entity.ParameterNames,
                Result = ToResultDetailDto(entity),
                ComputedMetric = ToComputedMetricDto(entity.ComputedMetric),
                ComputedState = ToComputedStateDto(entity.ComputedState),
                Configuration = entity.Configuration?.Save()?.ToString(),
                DisplayName = entity.DisplayName,
                LongDescription = entity.LongDescription,
                PreviewData = entity.PreviewData,
                PreviewType = entity.PreviewType,
                RelatedEntities = entity.RelatedEntities ?? Array.Empty<Guid>(),
                RelatedItems = relatedEntities != null ? relatedEntities.Select(ToRelatedEntityDto).ToArray() : null,
                ShortDescription = entity.ShortDescription,
                ProjectPath = entity.ProjectPath,
                CreatedUTC = entity.CreatedUTC,
                UpdatedUTC = entity.UpdatedUTC,
                LastEditedBy = entity.LastEditedBy,
                CreatedBy = entity.CreatedBy,
                AnalysisViewXML = entity.AnalysisViewXML,
                ModuleInfo = moduleInfo?.Modules?.Select(ToDto).ToArray()
            };
            return entityDto;
        }

        /// <summary>
        /// Module parameters are delegated to DataCatalogItemParametersInfoDtoBuilder; this method
        /// only copies the name and the default flag.
        /// </summary>
        private static CatalogModuleInfoDto ToDto(MorphProjectModuleInfo info)
        {
            return new CatalogModuleInfoDto
            {
                ModuleName = info.ModuleName,
                IsDefault = info.IsDefault,
                Parameters = DataCatalogItemParametersInfoDtoBuilder.ToDto(info.Parameters, null, null)
            };
        }
        
        /// <summary>
        /// Every enum field is written with ToString(). FromDto(CatalogItemCommandDto) parses these
        /// names back without regard to case, so the round trip keeps each value. The entity's
        /// ParentItemId travels under the DTO name ParentId. A null ParameterMapping stays null
        /// here, while FromDto turns a null mapping into an empty dictionary.
        /// </summary>
        public static CatalogItemCommandDto ToCommandItemDto(CatalogItemCommandEntity itemCommand)
        {
            return new CatalogItemCommandDto
            {
                Id = itemCommand.Id,
                ParentDirId = itemCommand.ParentDirId,
                EntityType = itemCommand.EntityType.ToString(),
                Label = itemCommand.Label,
                ParentId = itemCommand.ParentItemId,
                Name = itemCommand.Name,
                Options = ToDto(itemCommand.Options),
                CommandType = itemCommand.ItemCommandType.ToString(),
                ParameterMapping = itemCommand.ParameterMapping?.Select(ToDto).ToArray(),
                Target = itemCommand.Target,
                TargetType = itemCommand.TargetType.ToString(),
                Action = itemCommand.Action.ToString(),
                CreatedUTC = itemCommand.CreatedUTC,
                UpdatedUTC = itemCommand.UpdatedUTC,
            };
        }

        /// <summary>
        /// The dictionary key becomes ParameterName. Source is sent as its enum name, which
        /// FromCommandParameterSourceCode must be able to parse when the command comes back.
        /// </summary>
        private static CatalogItemCommandParameterMappingDto ToDto(KeyValuePair<string, CatalogItemCommandParameterMapping> mapping)
        {
            return new CatalogItemCommandParameterMappingDto
            {
                ParameterName = mapping.Key,
                Value = new CatalogItemCommandValueMappingDto
                {
                    Contents = mapping.Value.Value,
                    Source = mapping.Value.Source.ToString()
                }
            };
        }

        /// <summary>
        /// Only the three known option subclasses are accepted, and any other subclass throws
        /// ArgumentOutOfRangeException. A new options type therefore needs a branch here and a
        /// matching case in FromDtoCommandOptions. ColumnValueSeparator is set only for column
        /// options; for row and general options it keeps the DTO's default.
        /// </summary>
        private static CatalogItemCommandOptionsDto ToDto(CatalogItemCommandOptionsBase commandOptions)
        {
            var dto = new CatalogItemCommandOptionsDto
            {
                AlwaysPromptForParameters = commandOptions.AlwaysPromptForParameters,
                ReloadOnCompletion = commandOptions.ReloadOnCompletion
            };
            if (commandOptions is CatalogItemColumnCommandOptions catalogItemColumnCommandOptions)
            {
                dto.ColumnValueSeparator = catalogItemColumnCommandOptions.ColumnValueSeparator;
            } 
            else if (commandOptions is CatalogItemRowCommandOptions || commandOptions is CatalogItemGeneralCommandOptions)
            {
                // no additional properties
            }
            else
            {
                // Reached for an options subclass other than the column, row and general types
                // tested above.
                throw new ArgumentOutOfRangeException(nameof(commandOptions));
            }

            return dto;
        }

        /// <summary>
        /// A small summary used for RelatedItems. ResultTypeCode is the enum name of the entity's
        /// Type, the same code CatalogResultDto.TypeCode carries.
        /// </summary>
        public static CatalogRelatedEntityDto ToRelatedEntityDto(CatalogEntity entity)
        {
            return new CatalogRelatedEntityDto
            {
                Icon = entity.Icon,
                Id = entity.Id,
                Name = entity.DisplayName,
                ShortDescription = entity.ShortDescription,
                ResultTypeCode = entity.Type.ToString()
            };
        }

        /// <summary>
        /// Only the raw query text is carried to the client.
        /// </summary>
        private static CatalogDatabaseQueryDto ToDto(CatalogDatabaseQueryResult databaseQuery)
        {
            return new CatalogDatabaseQueryDto
            {
                Body = databaseQuery.RawQuery,
            };
        }

        /// <summary>
        /// A field-for-field copy that FromDto(CatalogMetadataEntityDto) mirrors, so both must
        /// change together when a field is added.
        /// </summary>
        private static CatalogMetadataEntityDto ToDto(CatalogMetadataEntity entity)
        {
            return new CatalogMetadataEntityDto
            {
               Container = entity.Container,
               Description = entity.Description,
               Name = entity.Name,
               DataRole = entity.DataRole,
               DataType = entity.DataType,
               IsOptional = entity.IsOptional,
               CreatedUTC = entity.CreatedUTC,
            };
        }

        /// <summary>
        /// The record is dereferenced without a check, so a null certification throws here. FromDto
        /// below maps a missing DTO to NotCertified rather than null, which keeps entities built by
        /// FromDto safe to pass back through ToDto.
        /// </summary>
        public static CatalogCertifificationRecordDto ToDto(CatlogCertifificationRecord record)
        {
            return new CatalogCertifificationRecordDto()
            {
                Signature = record.Signature,
                CertifiedBy = record.CertifiedBy,
                ExpiresUTC = record.ExpiresUTC,
            };
        }

        public static CatlogCertifificationRecord FromDto(CatalogCertifificationRecordDto dto)
        {
            // A missing certification in the request becomes the NotCertified value, not null.
            if (dto == null) return CatlogCertifificationRecord.NotCertified;

            return new CatlogCertifificationRecord()
            {
                Signature = dto.Signature,
                CertifiedBy = dto.CertifiedBy,
                ExpiresUTC = dto.ExpiresUTC,
            };
        }

        
        /// <summary>
        /// Rebuilds an entity from a request DTO. Missing collections become empty, so later code
        /// can iterate them without checking. Type is parsed from dto.Result?.TypeCode, so a DTO
        /// with no Result, or with an unknown type code, throws in FromDtoEntityTypeCode. Commands
        /// are parsed one by one and throw on the first bad code.
        /// </summary>
        public static CatalogEntity FromDto(CatalogEntityDto dto)
        {
            var result = new CatalogEntity
            {
                Id = dto.Id,
                ParentId = dto.ParentId,
                FullPath = dto.FullPath,
                Certification = FromDto(dto.Certification),
                Icon = dto.Icon,
                Metadata = dto.Metadata?.Select(FromDto).ToList() ?? new List<CatalogMetadataEntity>(),
                Commands = dto.Commands?.Select(FromDto).ToList() ?? new List<CatalogItemCommandEntity>(),
                Tags = dto.Tags,
                ParameterNames = dto.ParameterNames ?? Array.Empty<string>(),
                Type = FromDtoEntityTypeCode(dto.Result?.TypeCode),
                ResultDetail = FromDtoResultDetail(dto),
                Configuration = CatalogEntityConfiguration.Parse(dto.Configuration),
                DisplayName = dto.DisplayName,
                LongDescription = dto.LongDescription,
                PreviewData = dto.PreviewData,
                PreviewType = dto.PreviewType,
                RelatedEntities = dto.RelatedEntities ?? Array.Empty<Guid>(),
                ShortDescription = dto.ShortDescription,
                ProjectPath = dto.ProjectPath,
                CreatedUTC = dto.CreatedUTC,
                UpdatedUTC = dto.UpdatedUTC,
                LastEditedBy = dto.LastEditedBy,
                CreatedBy = dto.CreatedBy,
                AnalysisViewXML = dto.AnalysisViewXML
            };

            // When the client sends no serialized configuration, the partition is rebuilt from the
            // result fields instead. For example, TypeCode "StaticFile" with StaticFilePartition
            // "p1" and connector name "conn" yields a ConnectorPartitionConfiguration whose
            // PartitionName is "p1". Without a connector name, the configuration stays as Parse
            // returned it.
            if (string.IsNullOrEmpty(dto.Configuration))
            {
                if (dto.Result?.StaticFilePartition != null &&
                    result.Type == CatalogEntityType.StaticFile &&
                    !string.IsNullOrWhiteSpace(dto.Result.StaticFileConnectorName))
                {
                    result.Configuration = dto.Result.StaticFilePartition != null
                        ? new ConnectorPartitionConfiguration
                        {
                            PartitionName = dto.Result.StaticFilePartition
                        }
                        : CatalogEntityConfiguration.None;
                }
                
                // The remote-folder counterpart of the static-file block. Type holds one value, so
                // at most one of the two blocks assigns Configuration.
                if (dto.Result?.StaticFolderPartition != null &&
                    result.Type == CatalogEntityType.RemoteFolder &&
                    !string.IsNullOrWhiteSpace(dto.Result.StaticFolderConnectorName))
                {
                    result.Configuration = dto.Result.StaticFolderPartition != null
                        ? new ConnectorPartitionConfiguration
                        {
                            PartitionName = dto.Result.StaticFolderPartition
                        }
                        : CatalogEntityConfiguration.None;
                }
            }
            
            return result;
        }
        

        /// <summary>
        /// An extension used by both ToDto and the search results. Null gives null. When errors
        /// exist, only the errors and a short failure text are returned, and the value fields are
        /// left unset. The text is kept whole below 50 characters; otherwise its first 47
        /// characters plus "..." are sent, giving 50. For example, a 60-character text becomes 47
        /// characters plus "...", a 49-character text is kept, and an empty text becomes null.
        /// </summary>
        public static CatalogComputedMetricDto ToComputedMetricDto(this CatalogEntityComputedMetric computedMetric)
        {
            if (computedMetric == null)
            {
                return null;
            } 
            
            // A null Errors collection counts as no errors, so the normal value branch below is
            // taken.
            if (computedMetric.Errors?.Any() == true)
            {
                return new CatalogComputedMetricDto
                {
                    Errors = computedMetric.Errors.ToArray(),
                    FailedValueText = string.IsNullOrEmpty(computedMetric.FailedValueText) ? null : 
                        computedMetric.FailedValueText.Length < 50 ? computedMetric.FailedValueText :
                        computedMetric.FailedValueText.Substring(0, 50-3) + "..."
                };
            }
            
            return new CatalogComputedMetricDto
            {
                MainValue = computedMetric.MainValue,
                MainValueText = computedMetric.MainValueText,
                Zone = computedMetric.Zone,
                Thresholds = computedMetric.Thresholds,
                LastUpdatedUTC = computedMetric.LastUpdatedUTC,
            }; 
        }
        
        
        /// <summary>
        /// Follows the same rules as ToComputedMetricDto. Null gives null; any error replaces the
        /// value fields with the errors and a failure text cut to 50 characters (47 plus "..."); an
        /// empty text becomes null.
        /// </summary>
        public static CatalogComputedStateDto ToComputedStateDto(this CatalogEntityComputedState computedState)
        {
            if (computedState == null)
            {
                return null;
            } 
            
            if (computedState.Errors?.Any() == true)
            {
                return new CatalogComputedStateDto
                {
                    Errors = computedState.Errors.ToArray(),
                    FailedValueText = string.IsNullOrEmpty(computedState.FailedValueText) ? null : 
                        computedState.FailedValueText.Length < 50 ? computedState.FailedValueText :
                        computedState.FailedValueText.Substring(0, 50-3) + "..."
                };
            }
            
            return new CatalogComputedStateDto
            {
                ValueText = computedState.ValueText,
                MeaningKey = computedState.MeaningKey,
                MeaningDisplayName = computedState.MeaningDisplayName,
                MeaningColor = computedState.MeaningColor,
                LastUpdatedUTC = computedState.LastUpdatedUTC
            }; 
        }
        /// <summary>
        /// TypeCode is always filled. The remaining fields are filled only for the result type that
        /// matches, so each DTO carries one group of result fields.
        /// </summary>
        private static CatalogResultDto ToResultDetailDto(CatalogEntity entity)
        {
            CatalogResultDto result = new CatalogResultDto
            {
                TypeCode = entity.Type.ToString()
            };

            // For PowerBiAsset entities, only TypeCode is returned and ResultDetail isn't read at
            // all.
            if (entity.Type == CatalogEntityType.PowerBiAsset)
            {
                return result;
            }

            // Switches on the runtime type of ResultDetail. A null ResultDetail matches no type
            // pattern and falls to the default branch, so it throws.
            switch (entity.ResultDetail)
            {
                // Computed result kinds carry no extra fields beyond TypeCode.
                case CatalogComputedDatasetResult:
                case CatalogTransformerResult:
                case CatalogWorkflowResult:
                case CatalogExporterResult:
                case CatalogComputedServerFileResult:
                case CatalogComputedUriResult:
                    // no additional output here
                    break;
                case CatalogStaticDatasetResult static_dataset_result:
                    result.StaticDatasetFileName = static_dataset_result.ServerFilePath;
                    break;
                case CatalogStaticServerFileResult static_serverfile_result:
                    result.StaticFileName = static_serverfile_result.ServerFilePath;
                    result.StaticFileSource = static_serverfile_result.FileSource.ToString();
                    result.StaticFileConnectorName = static_serverfile_result.ConnectorName;
                    // The partition is sent only for connector sources. It is read from
                    // entity.Configuration and is null when that configuration isn't a
                    // ConnectorPartitionConfiguration.
                    if (static_serverfile_result.FileSource == CatalogStaticServerFileResult.Source.Connector)
                    {
                        result.StaticFilePartition = (entity.Configuration as ConnectorPartitionConfiguration)?.PartitionName;
                    }
                    
                    break;
                case CatalogFolderResult catalog_folder_result:
                    result.StaticFolderName = catalog_folder_result.FolderPath;
                    result.StaticFolderSource = catalog_folder_result.FolderSource.ToString();
                    result.StaticFolderConnectorName = catalog_folder_result.ConnectorName;
                    if (catalog_folder_result.FolderSource == CatalogFolderResult.Source.Connector)
                    {
                        // The same partition lookup as for static files, applied to folders whose
                        // source is a connector.
                        result.StaticFolderPartition = (entity.Configuration as ConnectorPartitionConfiguration)?.PartitionName;
                    }
                    
                    break;
                case CatalogStaticUriResult uriResult:
                    result.StaticUri = uriResult.URL;
                    break;
                case CatalogDatabaseQueryResult databaseQuery:
                    result.DatabaseQuery = ToDto(databaseQuery);
                    break;
                // Null entries in Rules map to null through ToStateRuleDto, and a null Rules array
                // stays null.
                case CatalogStateResult stateResult:
                    result.State = new CatalogStateDto
                    {
                        ValuePath = stateResult.ValuePath,
                        Rules = stateResult.Rules?.Select(ToStateRuleDto).ToArray()
                    };
                    break;
                // The zone, threshold and format helpers each pass null through as null.
                case CatalogMetricResult metricResult:
                    result.Metric = new CatalogMetricDto
                    {
                        ValuePath = metricResult.ValuePath,
                        Zones = ToZonesDto(metricResult.Zones),
                        Thresholds = ToThresholdsDto(metricResult.Thresholds),
                        Format = ToFormattingDto(metricResult.Format),
                    };
                    break;
                case CatalogTableauAssetResult tableauAsset:
                    result.TableauAsset = new TableauAssetDto
                    {
                        ConnectorName = tableauAsset.ConnectorName,
                        ProjectId = tableauAsset.ProjectId,
                        ProjectName = tableauAsset.ProjectName,
                        WorkbookId = tableauAsset.WorkbookId,
                        WorkbookName = tableauAsset.WorkbookName,
                        ViewId = tableauAsset.ViewId,
                        ViewName = tableauAsset.ViewName,
#pragma warning disable CS0618
                        Filters = tableauAsset.Filters?.Select((f) => new TableauAssetFilterDto
#pragma warning restore CS0618
                        {
                            Name = f.Name,
                            Value = f.Value,
                            MultipleValues = f.MultipleValues,
                            Separator = f.Separator,
                            TypeHint = f.TypeHint.ToString()
                        }).ToArray()
                    };
                    break;
                // Power BI filters carry no type hint, unlike the Tableau filters above.
                case CatalogPowerBiAssetResult powerBiAsset:
                    result.PowerBiAsset = new PowerBiAssetDto
                    {
                        ConnectorName =powerBiAsset.ConnectorName,
                        TargetType = powerBiAsset.TargetType.ToString(),
                        ReportId = powerBiAsset.ReportId,
                        ReportName = powerBiAsset.ReportName,
                        DashboardId = powerBiAsset.DashboardId,
                        DashboardName = powerBiAsset.DashboardName,
                        UseWorkspace = powerBiAsset.UseWorkspace,
                        WorkspaceId = powerBiAsset.WorkspaceId,
                        WorkspaceName = powerBiAsset.WorkspaceName,
                        Filters = powerBiAsset.Filters?.Select((f) => new PowerBiAssetFilterDto
                        {
                            Name = f.Name, Value = f.Value, MultipleValues = f.MultipleValues, Separator = f.Separator
                        }).ToArray()
                    };
                    break;
                default:
                    // Reached for a result detail type with no case above, including a null
                    // ResultDetail.
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Enum fields are sent as their names. FromMetricFormatDto parses them back and falls back
        /// to fixed defaults when a name doesn't parse. Null gives null here, while the reverse
        /// direction turns null into a default format.
        /// </summary>
        public static CatalogMetricFormatDto ToFormattingDto(this CatalogMetricFormat format)
        {
            if (format == null)
            {
                return null;
            }
            return new CatalogMetricFormatDto
            {
                NoFormatting = format.NoFormatting,
                DecimalSeparator = format.DecimalSeparator.ToString(),
                DecimalPlaces = format.DecimalPlaces,
                ThousandSeparator = format.ThousandSeparator.ToString(),
                NegativeNumberFormat = format.NegativeNumberFormat.ToString(),
                NoScaling = format.NoScaling,
                ThousandsScalingPrefix = format.ThousandsScalingPrefix,
                MillionsScalingPrefix = format.MillionsScalingPrefix,
                BillionsScalingPrefix = format.BillionsScalingPrefix,
                NumberCustomPrefix = format.NumberCustomPrefix,
                NumberCustomPostfix = format.NumberCustomPostfix
            };
        }
        
        /// <summary>
        /// Each threshold becomes a DTO with either Value (a Fixed threshold) or ValuePath (a
        /// SharedMemory threshold). A threshold of any other subclass gets both fields null, and
        /// FromMetricThresholdDto would then throw on it.
        /// </summary>
        private static CatalogMetricThresholdDto[] ToThresholdsDto(CatalogMetricThreshold[] thresholds)
        {
            if (thresholds == null)
            {
                return null;
            }
            
            return thresholds?.Select(t => new CatalogMetricThresholdDto
            {
                Value = (t as CatalogMetricThreshold.Fixed)?.Value,
                ValuePath = (t as CatalogMetricThreshold.SharedMemory)?.ValuePath
            }).ToArray();
        }

        /// <summary>
        /// Only the zone's Type is carried across.
        /// </summary>
        private static CatalogMetricZoneDto[] ToZonesDto(CatalogMetricZone[] metricResultZones)
        {
            if (metricResultZones == null)
            {
                return null;
            }

            return metricResultZones.Select((zone) => new CatalogMetricZoneDto
            {
                Type = zone.Type,
            }).ToArray();
        }
        
        /// <summary>
        /// Maps a whole rule array; a null array gives null and null rules give null entries.
        /// </summary>
        private static CatalogStateRuleDto[] ToStateRulesDto(CatalogStateRule[] rules)
        {
            if (rules == null)
            {
                return null;
            }

            return rules.Select(ToStateRuleDto).ToArray();
        }
        
        /// <summary>
        /// The predicate is sent as its enum name, which FromStateRuleDto parses back without
        /// regard to case.
        /// </summary>
        private static CatalogStateRuleDto ToStateRuleDto(CatalogStateRule rule)
        {
            if (rule == null)
            {
                return null;
            }

            return new CatalogStateRuleDto
            {
                Predicate = rule.Predicate.ToString(),
                Value = rule.Value,
                MeaningKey = rule.MeaningKey
            };
        }
        
        /// <summary>
        /// A null DTO gives a default-constructed format rather than null. Each enum field is
        /// parsed case-sensitively, since no ignoreCase is passed. A missing or unparsable name
        /// falls back silently to Comma, Comma or Minus respectively instead of raising an error.
        /// Enum.TryParse also accepts numeric strings, so "1" parses as the member with that value.
        /// </summary>
        public static CatalogMetricFormat FromMetricFormatDto(this CatalogMetricFormatDto catalogMetricFormatDto)
        {
            if (catalogMetricFormatDto == null)
            {
                return new CatalogMetricFormat();
            }
            
            return new CatalogMetricFormat()
            {
                NoFormatting = catalogMetricFormatDto.NoFormatting,
                DecimalSeparator = Enum.TryParse<CSContracts.DecimalSeparator>(catalogMetricFormatDto.DecimalSeparator ?? string.Empty, out var decimalSeparator) ? 
                    decimalSeparator : CSContracts.DecimalSeparator.Comma,
                DecimalPlaces = catalogMetricFormatDto.DecimalPlaces,
                ThousandSeparator = Enum.TryParse<CSContracts.ThousandSeparator>(catalogMetricFormatDto.ThousandSeparator ?? string.Empty, out var thousandSeparator) ? 
                    thousandSeparator : CSContracts.ThousandSeparator.Comma,
                NegativeNumberFormat = Enum.TryParse<CSContracts.NegativeNumberFormat>(catalogMetricFormatDto.NegativeNumberFormat ?? string.Empty, out var negativeFormat) ? 
                    negativeFormat : CSContracts.NegativeNumberFormat.Minus,
                NoScaling = catalogMetricFormatDto.NoScaling,
                ThousandsScalingPrefix = catalogMetricFormatDto.ThousandsScalingPrefix,
                MillionsScalingPrefix = catalogMetricFormatDto.MillionsScalingPrefix,
                BillionsScalingPrefix = catalogMetricFormatDto.BillionsScalingPrefix,
                NumberCustomPrefix = catalogMetricFormatDto.NumberCustomPrefix,
                NumberCustomPostfix = catalogMetricFormatDto.NumberCustomPostfix
            };
        }

        /// <summary>
        /// ValuePath takes priority over Value when both are set, and a whitespace-only path is
        /// ignored. For example, ValuePath " " with Value 5 gives a Fixed threshold of 5. A DTO
        /// with neither field set throws.
        /// </summary>
        private static CatalogMetricThreshold FromMetricThresholdDto(CatalogMetricThresholdDto arg)
        {
            if (!string.IsNullOrWhiteSpace(arg.ValuePath))
            {
                return new CatalogMetricThreshold.SharedMemory()
                {
                    ValuePath = arg.ValuePath
                };
            }

            if (arg.Value.HasValue)
            {
                return new CatalogMetricThreshold.Fixed()
                {
                    Value = arg.Value.GetValueOrDefault()
                };
            }
            
            throw new Exception("Invalid metric threshold definition");
        }
        
        /// <summary>
        /// Null gives null. The predicate is parsed without regard to case, and a missing or
        /// unknown predicate silently becomes Equals rather than failing.
        /// </summary>
        private static CatalogStateRule FromStateRuleDto(CatalogStateRuleDto rule)
        {
            if (rule == null)
            {
                return null;
            }

            return new CatalogStateRule
            {
                Predicate = Enum.TryParse<Morph.Server.BusinessLogic.Catalog.CatalogStatePredicateType>(rule.Predicate ?? string.Empty, ignoreCase: true, out var predicate) ? predicate : Morph.Server.BusinessLogic.Catalog.CatalogStatePredicateType.Equals,
                Value = rule.Value,
                MeaningKey = rule.MeaningKey
            };
        }

        /// <summary>
        /// The inverse of ToDto(CatalogMetadataEntity), copying the same fields.
        /// </summary>
        public static CatalogMetadataEntity FromDto(CatalogMetadataEntityDto dto)
        {
            return new CatalogMetadataEntity
            {
                Container = dto.Container,
                Description = dto.Description,
                Name = dto.Name,
                DataRole = dto.DataRole,
                DataType = dto.DataType,
                IsOptional = dto.IsOptional,
                CreatedUTC = dto.CreatedUTC,
            };
        }

        /// <summary>
        /// Each code string is parsed by a helper that throws on an unknown value, except
        /// EntityType, where a blank value falls back to Directory. The options subclass is chosen
        /// from CommandType, so the options always match the command's type.
        /// </summary>
        public static CatalogItemCommandEntity FromDto(CatalogItemCommandDto dto)
        {
            return new CatalogItemCommandEntity
            {
                Id = dto.Id,
                EntityType = FromCommandEntityTypeCode(dto.EntityType),
                ParentDirId = dto.ParentDirId,
                ParentItemId = dto.ParentId,
                Label = dto.Label,
                Name = dto.Name,
                ItemCommandType = FromCommandTypeCode(dto.CommandType),
                Target = dto.Target,
                TargetType = FromDtoCommandTargetTypeCode(dto.TargetType),
                Action = FromDtoCommandActionTypeCode(dto.Action),
                ParameterMapping = FromDtoCommandParameterMapping(dto.ParameterMapping),
                Options = FromDtoCommandOptions(dto.Options, dto.CommandType),
                CreatedUTC = dto.CreatedUTC,
                UpdatedUTC = dto.UpdatedUTC
            };
        }
        
        /// <summary>
        /// CommandType is parsed again here, so an invalid code throws from FromCommandTypeCode
        /// before the switch. dtoOptions is dereferenced, so a command DTO must include Options. A
        /// missing ReloadOnCompletion becomes false.
        /// </summary>
        private static CatalogItemCommandOptionsBase FromDtoCommandOptions(CatalogItemCommandOptionsDto dtoOptions, string dtoCommandType)
        {
            switch (FromCommandTypeCode(dtoCommandType))
            {
                case CatalogItemCommandType.Row:
                    return new CatalogItemRowCommandOptions
                    {
                        AlwaysPromptForParameters = dtoOptions.AlwaysPromptForParameters,
                        ReloadOnCompletion = dtoOptions.ReloadOnCompletion.GetValueOrDefault()
                    };
                case CatalogItemCommandType.Column:
                    return new CatalogItemColumnCommandOptions
                    {
                        AlwaysPromptForParameters = dtoOptions.AlwaysPromptForParameters,
                        ReloadOnCompletion = dtoOptions.ReloadOnCompletion.GetValueOrDefault(),
                        ColumnValueSeparator = dtoOptions.ColumnValueSeparator
                    };
                case CatalogItemCommandType.General:
                    return new CatalogItemGeneralCommandOptions
                    {
                        ReloadOnCompletion = dtoOptions.ReloadOnCompletion.GetValueOrDefault(),
                        AlwaysPromptForParameters = dtoOptions.AlwaysPromptForParameters
                    };
                // Enum.TryParse accepts any numeric string, so a code such as "7" that names no
                // member parses successfully and lands here.
                default: throw new Exception("Can't parse options for unknown DataCatalog command type: `" + dtoCommandType + "`");
            }
        }

        /// <summary>
        /// A null array gives an empty dictionary. A repeated ParameterName overwrites the earlier
        /// entry through the indexer, so the last one wins. A null ParameterName makes the
        /// dictionary throw. A mapping with no Value passes a null source, which fails to parse and
        /// throws.
        /// </summary>
        private static Dictionary<string, CatalogItemCommandParameterMapping> FromDtoCommandParameterMapping(CatalogItemCommandParameterMappingDto[] dtoParameterMapping)
        {
            if (dtoParameterMapping == null)
            {
                return new Dictionary<string, CatalogItemCommandParameterMapping>();
            }
            
            var result = new Dictionary<string, CatalogItemCommandParameterMapping>();
            foreach (var mappingDto in dtoParameterMapping)
            {
                result[mappingDto.ParameterName] = new CatalogItemCommandParameterMapping
                {
                    Value = mappingDto.Value?.Contents,
                    Source = FromCommandParameterSourceCode(mappingDto.Value?.Source),
                };
            }
            
            return result;
        }
        
        /// <summary>
        /// Parsing ignores case and throws for null, blank or unknown names. Numeric strings are
        /// accepted by Enum.TryParse even when they name no member.
        /// </summary>
        private static CatalogItemCommandTargetType FromDtoCommandTargetTypeCode(string targetType)
        {
            if (!Enum.TryParse<CatalogItemCommandTargetType>(targetType, ignoreCase: true, out var result))
            {
                throw new Exception("Invalid command TargetType: `" + targetType + "`");
            }

            return result;
        }
        
        /// <summary>
        /// The entity type comes from dto.Result?.TypeCode, so a request without a Result object
        /// fails here with a null code in the message.
        /// </summary>
        private static CatalogEntityType FromDtoEntityTypeCode(string entityType)
        {
            if (!Enum.TryParse<CatalogEntityType>(entityType, ignoreCase: true, out var result))
            {
                throw new Exception("Invalid DataCatalog entity type: `" + entityType + "`");
            }

            return result;
        }

        /// <summary>
        /// Parses the command action case-insensitively, throwing when the name doesn't parse.
        /// </summary>
        private static CatalogItemCommandActionType FromDtoCommandActionTypeCode(string entityType)
        {
            if (!Enum.TryParse<CatalogItemCommandActionType>(entityType, ignoreCase: true, out var result))
            {
                throw new Exception("Invalid Catalog command action type: `" + entityType + "`");
            }

            return result;
        }

        /// <summary>
        /// Used twice per command DTO, once for ItemCommandType and again inside
        /// FromDtoCommandOptions.
        /// </summary>
        private static CatalogItemCommandType FromCommandTypeCode(string entityType)
        {
            if (!Enum.TryParse<CatalogItemCommandType>(entityType, ignoreCase: true, out var result))
            {
                throw new Exception("Invalid Catalog Command type: `" + entityType + "`");
            }

            return result;
        }

        private static CatalogItemCommandEntityType FromCommandEntityTypeCode(string entityType)
        {
            // A blank entity type defaults to Directory; every other parser in this file throws on
            // null or blank input.
            if (string.IsNullOrWhiteSpace(entityType))
            {
                return CatalogItemCommandEntityType.Directory;
            }
            if (!Enum.TryParse<CatalogItemCommandEntityType>(entityType, ignoreCase: true, out var result))
            {
                throw new Exception("Invalid Catalog Command entity type: `" + entityType + "`");
            }

            return result;
        }
        
        /// <summary>
        /// A null source, for example from a mapping whose Value is missing, fails TryParse and
        /// throws.
        /// </summary>
        private static CatalogItemCommandParameterSource FromCommandParameterSourceCode(string entityType)
        {
            if (!Enum.TryParse<CatalogItemCommandParameterSource>(entityType, ignoreCase: true, out var result))
            {
                throw new Exception("Invalid Catalog parameter mapping source: `" + entityType + "`");
            }

            return result;
        }

        /// <summary>
        /// Returns at most limit items, and HasMore is true when the list holds more than that. For
        /// example, 11 entities with a limit of 10 give 10 items and HasMore true. TotalItemsCount
        /// is passed through unchanged. Items are built without related entities or module info, so
        /// those fields are null.
        /// </summary>
        public static CatalogEntityListDto ToDto(List<CatalogEntity> states, int totalCount, int limit)
        {
            return new CatalogEntityListDto
            {
                Items = states.Take(limit).Select((entity) => ToDto(entity)).ToList(),
                TotalItemsCount = totalCount,
                HasMore = states.Count > limit
            };
        }
        
        /// <summary>
        /// Follows the same paging rule as the entity list: Take(limit) for Items, and HasMore when
        /// results.Count exceeds limit.
        /// </summary>
        public static CatalogSearchResultsDto ToDto(List<CatalogSearchResult> results, int totalCount, int limit)
        {
            return new CatalogSearchResultsDto
            {
                Items = results.Take(limit).Select(ToDto).ToList(),
                TotalItemsCount = totalCount,
                HasMore = results.Count > limit
            };
        }
        
        /// <summary>
        /// DirectoryId is null when the parent id equals the default value of its type. SearchHits
        /// must be non-null because it is enumerated directly.
        /// </summary>
        public static CatalogSearchResultDto ToDto(CatalogSearchResult result)
        {
            return new CatalogSearchResultDto
            {
                EntityId = result.Entity.Id,
                DirectoryPath = result.Entity.ParentDirectoryPath,
                DirectoryId = result.Entity.ParentId == default ? null : result.Entity.ParentId,
                CatalogItemName = result.Entity.DisplayName,
                ResultTypeCode = result.Entity.Type.ToString(),
                SearchHits = result.SearchHits.Select(ToDto).ToList(),
                Metric = result.Entity.ComputedMetric == null ? null : ToComputedMetricDto(result.Entity.ComputedMetric),
                State = result.Entity.ComputedState == null ? null : ToComputedStateDto(result.Entity.ComputedState),
            };
        }
        
        /// <summary>
        /// StartIndex and EndIndex are copied unchanged from the hit, and the DTO is built without
        /// checking their range.
        /// </summary>
        public static CatalogSearchHitDto ToDto(CatalogSearchHit searchHit)
        {
            return new CatalogSearchHitDto
            {
                Contents = searchHit.Contents,
                MatchedIn = searchHit.MatchedIn,
                MetadataFieldName = searchHit.MetadataFieldName,
                StartIndex = searchHit.StartIndex,
                EndIndex = searchHit.EndIndex
            };
        }


        /// <summary>
        /// Projects the editable fields. ParameterNames is empty for entities that can't be
        /// computed, and ProjectPath is null without a project file. The `as` casts leave the URL
        /// and dataset fields null for other result types. File and folder fields are filled only
        /// for the matching result type, and the partition only when the source is a connector.
        /// </summary>
        public static CatalogPatchEntityDto ToPatchDto(CatalogEntity entity)
        {
            var result =  new CatalogPatchEntityDto
            {
                DisplayName = entity.DisplayName,
                ShortDescription = entity.ShortDescription,
                Icon = entity.Icon,
                ParameterNames = entity.CanBeComputed() ? entity.ParameterNames : Array.Empty<string>(),
                ProjectPath = entity.HasProjectFile() ? entity.ProjectPath : null,
                StaticLinkUrl = (entity.ResultDetail as CatalogStaticUriResult)?.URL,
                StaticDatasetFileName = (entity.ResultDetail as CatalogStaticDatasetResult)?.ServerFilePath,
            };
            if (entity.ResultDetail is CatalogStaticServerFileResult catalogStaticServerFileResult)
            {
                result.StaticFileName = catalogStaticServerFileResult.ServerFilePath;
                result.StaticFileConnectorName = catalogStaticServerFileResult.ConnectorName;
                result.StaticFileSource = catalogStaticServerFileResult.FileSource.ToString();
                if (catalogStaticServerFileResult.FileSource == CatalogStaticServerFileResult.Source.Connector)
                {
                    result.StaticFilePartition = (entity.Configuration as ConnectorPartitionConfiguration)?.PartitionName;
                }
            }
            if (entity.ResultDetail is CatalogFolderResult catalogStaticFolderResult)
            {
                result.StaticFolderName = catalogStaticFolderResult.FolderPath;
                result.StaticFolderConnectorName = catalogStaticFolderResult.ConnectorName;
                result.StaticFolderSource = catalogStaticFolderResult.FolderSource.ToString();
                if (catalogStaticFolderResult.FolderSource == CatalogFolderResult.Source.Connector)
                {
                    result.StaticFolderPartition = (entity.Configuration as ConnectorPartitionConfiguration)?.PartitionName;
                }
            }

            return result;
        }

        /// <summary>
        /// Mutates the entity in place and reports problems through modelStateDictionary instead of
        /// throwing. It is not all-or-nothing: an early return keeps the assignments already made
        /// and skips every later section. DisplayName, ShortDescription and Icon are always
        /// overwritten, so a null in the patch clears them.
        /// </summary>
        public static void ApplyPatchToEntity(CatalogPatchEntityDto patchDto, CatalogEntity entity, ModelStateDictionary modelStateDictionary)
        {
            entity.DisplayName = patchDto.DisplayName;
            entity.ShortDescription = patchDto.ShortDescription;
            entity.Icon = patchDto.Icon;
            // A blank path is ignored for entities without a project file; only a non-blank one is
            // an error.
            if (entity.HasProjectFile())
            {
                entity.ProjectPath = patchDto.ProjectPath;
            }
            else if (!string.IsNullOrWhiteSpace(patchDto.ProjectPath))
            {
                modelStateDictionary.AddModelError(nameof(patchDto.ProjectPath), $"Can't set project path for entity of type `{entity.Type}`");
            }

            // For computable entities a null list clears the parameters to empty. For other
            // entities an empty list is accepted silently.
            if (entity.CanBeComputed())
            {
                entity.ParameterNames = patchDto.ParameterNames ?? Array.Empty<string>();
            }
            else if (patchDto.ParameterNames?.Any() == true)
            {
                modelStateDictionary.AddModelError(nameof(patchDto.ParameterNames), $"Can't set parameters for entity of type `{entity.Type}`");
            }  
            if (entity.ResultDetail is CatalogStaticUriResult staticUri)
            {
                // A null URL is checked as an empty string, which fails. A relative value such as
                // "reports/x" also fails because only absolute URIs are accepted. On failure the
                // method returns, so no file or folder changes are applied.
                if (!Uri.TryCreate(patchDto.StaticLinkUrl ?? string.Empty, UriKind.Absolute, out _))
                {
                    modelStateDictionary.AddModelError(nameof(patchDto.StaticLinkUrl), "Static link url is not valid");
                    return;
                }
                staticUri.URL = patchDto.StaticLinkUrl;
            }
            else if (!string.IsNullOrWhiteSpace(patchDto.StaticLinkUrl))
            {
                modelStateDictionary.AddModelError(nameof(patchDto.StaticLinkUrl), $"Can't set static link url for entity of type `{entity.Type}`");
            }
            // A blank file name records an error and leaves the current dataset path in place.
            if (entity.ResultDetail is CatalogStaticDatasetResult staticDataset)
            {
                if (!string.IsNullOrWhiteSpace(patchDto.StaticDatasetFileName))
                {
                    staticDataset.ServerFilePath = patchDto.StaticDatasetFileName;
                }
                else
                {
                    modelStateDictionary.AddModelError(nameof(patchDto.StaticDatasetFileName), $"Can't set static dataset file name for entity of type `{entity.Type}`");
                }
            }
            
            if (entity.ResultDetail is CatalogStaticServerFileResult catalogStaticServerFileResult)
            {
                // Only the exact empty string is an error. A null or whitespace-only name keeps
                // the current path, because it is skipped by the IsNullOrWhiteSpace check further
                // down.
                if (patchDto.StaticFileName == string.Empty)
                {
                    modelStateDictionary.AddModelError(nameof(patchDto.StaticFileName), $"Static file name cannot be empty");
                    return;
                }

                // The source name is parsed without regard to case, and a blank source keeps the
                // current one. An unparsable source records an error and stops the method.
                if (!string.IsNullOrWhiteSpace(patchDto.StaticFileSource))
                {
                    if (Enum.TryParse<CatalogStaticServerFileResult.Source>(patchDto.StaticFileSource, true, out var fileSource))
                    {
                        catalogStaticServerFileResult.FileSource = fileSource;
                    }
                    else
                    {
                        modelStateDictionary.AddModelError(nameof(patchDto.StaticFileSource), $"Invalid static file source: '{patchDto.StaticFileSource}'.");
                        return;
                    }
                }
                
                if (!string.IsNullOrWhiteSpace(patchDto.StaticFileName))
                {
                    catalogStaticServerFileResult.ServerFilePath = patchDto.StaticFileName;
                }
                // Switching to the server source drops the partition configuration and the
                // connector name.
                if (catalogStaticServerFileResult.FileSource == CatalogStaticServerFileResult.Source.Server)
                {
                    entity.Configuration = CatalogEntityConfiguration.None;
                    catalogStaticServerFileResult.ConnectorName = null;
                }
                if (catalogStaticServerFileResult.FileSource == CatalogStaticServerFileResult.Source.Connector)
                {
                    // A null partition resets the configuration to None. For example, source
                    // "connector" with partition "p" and a blank connector name sets partition "p"
                    // and keeps the existing connector name.
                    entity.Configuration = patchDto.StaticFilePartition != null
                        ? new ConnectorPartitionConfiguration
                        {
                            PartitionName = patchDto.StaticFilePartition,
                            ExpectedConnectorType = null
                        }
                        : CatalogEntityConfiguration.None;

                    if (!string.IsNullOrWhiteSpace(patchDto.StaticFileConnectorName))
                    {
                        catalogStaticServerFileResult.ConnectorName = patchDto.StaticFileConnectorName;
                    }
                }
            }
            else
            {
                // Any non-null file field counts as an attempt to set it, including an empty
                // string, and is rejected for entities whose result isn't a static server file.
                if (patchDto.StaticFileName != null || patchDto.StaticFileConnectorName != null || patchDto.StaticFileSource != null || patchDto.StaticFilePartition != null)
                {
                      modelStateDictionary.AddModelError(nameof(patchDto.StaticFileName), $"Can't set static file properties for entity of type `{entity.Type}`");
                }
            }
            
            if (entity.ResultDetail is CatalogFolderResult catalogStaticFolderResult)
            {
                // Applies the same rule as for files: only the exact empty string is an error, and
                // a null or whitespace-only name keeps the current folder path.
                if (patchDto.StaticFolderName == string.Empty)
                {
                    modelStateDictionary.AddModelError(nameof(patchDto.StaticFolderName), $"Static folder name cannot be empty");
                    return;
                }

                if (!string.IsNullOrWhiteSpace(patchDto.StaticFolderSource))
                {
                    if (Enum.TryParse<CatalogFolderResult.Source>(patchDto.StaticFolderSource, true, out var folderSource))
                    {
                        catalogStaticFolderResult.FolderSource = folderSource;
                    }
                    else
                    {
                        modelStateDictionary.AddModelError(nameof(patchDto.StaticFolderSource), $"Invalid static folder source: '{patchDto.StaticFolderSource}'.");
                        return;
                    }
                }
                
                if (!string.IsNullOrWhiteSpace(patchDto.StaticFolderName))
                {
                    catalogStaticFolderResult.FolderPath = patchDto.StaticFolderName;
                }
                // The folder counterpart of the file source handling. The server source clears the
                // configuration and connector name, and the connector source sets or resets the
                // partition.
                if (catalogStaticFolderResult.FolderSource == CatalogFolderResult.Source.Server)
                {
                    entity.Configuration = CatalogEntityConfiguration.None;
                    catalogStaticFolderResult.ConnectorName = null;
                }
                if (catalogStaticFolderResult.FolderSource == CatalogFolderResult.Source.Connector)
                {
                    entity.Configuration = patchDto.StaticFolderPartition != null
                        ? new ConnectorPartitionConfiguration
                        {
                            PartitionName = patchDto.StaticFolderPartition,
                            ExpectedConnectorType = null
                        }
                        : CatalogEntityConfiguration.None;

                    if (!string.IsNullOrWhiteSpace(patchDto.StaticFolderConnectorName))
                    {
                        catalogStaticFolderResult.ConnectorName = patchDto.StaticFolderConnectorName;
                    }
                }
            }
            else
            {
                // Any non-null folder field is rejected for entities whose result isn't a folder.
                if (patchDto.StaticFolderName != null || patchDto.StaticFolderConnectorName != null || patchDto.StaticFolderSource != null || patchDto.StaticFolderPartition != null)
                {
                    modelStateDictionary.AddModelError(nameof(patchDto.StaticFolderName), $"Can't set static folder properties for entity of type `{entity.Type}`");
                }
            }
        }
        
        
        /// <summary>
        /// A null list gives an empty Items list rather than null.
        /// </summary>
        public static CatalogBrowseDto ToBrowseDto(List<CatalogEntity> browseResult)
        {
            return new CatalogBrowseDto
            {
                Items = browseResult?.Select((item) => new CatalogEntityBrowseDto
                {
                    Id =  item.Id,
                    Icon = item.Icon,
                    Type = item.Type.ToString(),
                    DisplayName = item.DisplayName,
                    FullPath = item.FullPath
                }).ToList() ?? new List<CatalogEntityBrowseDto>()
            };
        }
        
        /// <summary>
        /// Maps each evaluated entity subtype to an action name and the fields the client needs to
        /// follow it. The remote file and folder actions also carry the connector and partition.
        /// Any other subtype throws ArgumentOutOfRangeException.
        /// </summary>
        public static CatalogEvaluatedItemDto ToEvaluateItemResponseDto(CatalogEvaluatedEntity result)
        {
            var responseDto = new CatalogEvaluatedItemDto
            {
                Id = result.Id
            };

            switch (result)
            {
                case CatalogEvaluatedEntity.GoToUrl gotoResult:
                    responseDto.Action = "RedirectToUrl";
                    responseDto.EvaluatedUrl = gotoResult.Url;
                    break;
                case CatalogEvaluatedEntity.OpenRemoteFile openRemoteFileResult:
                    responseDto.Action = "OpenRemoteFile";
                    responseDto.Path = openRemoteFileResult.Path;
                    responseDto.Connector = openRemoteFileResult.Connector;
                    responseDto.PartitionName = openRemoteFileResult.PartitionName;
                    break;
                case CatalogEvaluatedEntity.OpenRemoteFolder openRemoteFolderResult:
                    responseDto.Action = "OpenRemoteFolder";
                    responseDto.Path = openRemoteFolderResult.Path;
                    responseDto.Connector = openRemoteFolderResult.Connector;
                    responseDto.PartitionName = openRemoteFolderResult.PartitionName;
                    break;
                case CatalogEvaluatedEntity.OpenServerFile openServerFileResult:
                    responseDto.Action = CatalogEvaluatedItemDto.PossibleActions.OpenServerFile;
                    responseDto.Path = openServerFileResult.Path;
                    break;
                case CatalogEvaluatedEntity.OpenServerFolder openServerFolderResult:
                    responseDto.Action = CatalogEvaluatedItemDto.PossibleActions.OpenServerFolder;
                    responseDto.Path = openServerFolderResult.Path;
                    break;
                default: throw new ArgumentOutOfRangeException("Unknown evaluated entity type");
            }

            return responseDto;
        }

        public static CatalogEvaluateAssetParameter[] FromEvaluateAssetParametersDto(CatalogEvaluateItemParameterDto[] requestDtoParameters)
        {
            // A null request gives an empty array, so the duplicate check below always has an
            // array to work with.
            var parameters = requestDtoParameters?.Select((dto) => new CatalogEvaluateAssetParameter
            {
                Name = dto.Name,
                Values = dto.Values
            }).ToArray() ?? Array.Empty<CatalogEvaluateAssetParameter>();
                
            // duplicate names validation
            var duplicateParameterNames = parameters.GroupBy((p) => p.Name)
                .Where((g) => g.Count() > 1)
                .Select((g) => g.Key)
                .ToArray();
            if (duplicateParameterNames.Any())
            {
                throw new DataValidationError("Parameters", "Duplicate parameter names: " + string.Join(", ", duplicateParameterNames));
            }

            return parameters;
        }

        /// <summary>
        /// Null gives null here, unlike FromEvaluateAssetParametersDto, which turns null into an
        /// empty array.
        /// </summary>
        public static CatalogEvaluateItemParameterDto[] ToEvaluateAssetParametersDto(CatalogEvaluateAssetParameter[] parameters)
        {
            if (parameters == null)
            {
                return null;
            }
            return parameters.Select(p => new CatalogEvaluateItemParameterDto
            {
                Name = p.Name,
                Values = p.Values
            }).ToArray();
        }
        
        /// <summary>
        /// Compares the patch before and after editing. When ProjectPath is unchanged, ItemProject
        /// is added to the skip list, so project validation runs only when the path changed. The
        /// comparison is ordinal and case-sensitive, and two nulls count as equal. For example,
        /// "a.morph" and "A.morph" count as a change.
        /// </summary>
        public static CatalogSetItemOptions.ValidationBehavior ToEntityPatchValidationBehavior(
            CatalogPatchEntityDto original,
            CatalogPatchEntityDto modified)
        {
            var validation = new CatalogSetItemOptions.ValidationBehavior();
            if (original.ProjectPath == modified.ProjectPath)
            {
                validation.SkipProperties.Add(CatalogSetItemOptions.ValidationBehavior.SkipProperty.ItemProject);
            }
            return validation;
        }
    }
}
