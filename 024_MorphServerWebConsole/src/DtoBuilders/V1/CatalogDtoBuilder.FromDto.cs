using System;
using System.Linq;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.Dto.Catalog;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static partial class CatalogDtoBuilder
    {
        /// <summary>
        /// The result detail of an item sent as a DTO, the inverse of ToResultDetailDto: the result type
        /// of its type code, with the members that type carries (a missing source reads as Server, an
        /// unknown filter type hint or Power BI target as the first value, as the catalog file reader
        /// does). A computed type carries nothing more than its type; a directory has no result detail.
        /// </summary>
        private static CatalogEntityResult FromDtoResultDetail(CatalogEntityDto dto)
        {
            var result = dto.Result;
            switch (FromDtoEntityTypeCode(result?.TypeCode))
            {
                case CatalogEntityType.ComputedDataset: return new CatalogComputedDatasetResult();
                case CatalogEntityType.Transformer: return new CatalogTransformerResult();
                case CatalogEntityType.Workflow: return new CatalogWorkflowResult();
                case CatalogEntityType.Exporter: return new CatalogExporterResult();
                case CatalogEntityType.ComputedFile: return new CatalogComputedServerFileResult();
                case CatalogEntityType.ComputedLink: return new CatalogComputedUriResult();
                case CatalogEntityType.StaticDataset:
                    return new CatalogStaticDatasetResult { ServerFilePath = result.StaticDatasetFileName };
                case CatalogEntityType.StaticFile:
                    return new CatalogStaticServerFileResult
                    {
                        ServerFilePath = result.StaticFileName,
                        ConnectorName = result.StaticFileConnectorName,
                        FileSource = Enum.TryParse<CatalogStaticServerFileResult.Source>(result.StaticFileSource, true, out var fileSource) ? fileSource : CatalogStaticServerFileResult.Source.Server
                    };
                case CatalogEntityType.RemoteFolder:
                    return new CatalogFolderResult
                    {
                        FolderPath = result.StaticFolderName,
                        ConnectorName = result.StaticFolderConnectorName,
                        FolderSource = Enum.TryParse<CatalogFolderResult.Source>(result.StaticFolderSource, true, out var folderSource) ? folderSource : CatalogFolderResult.Source.Server
                    };
                case CatalogEntityType.StaticLink:
                    return new CatalogStaticUriResult { URL = result.StaticUri };
                case CatalogEntityType.DatabaseQuery:
                    return new CatalogDatabaseQueryResult { RawQuery = result.DatabaseQuery?.Body };
                case CatalogEntityType.State:
                    return new CatalogStateResult
                    {
                        ValuePath = result.State?.ValuePath,
                        Rules = result.State?.Rules?.Select(FromStateRuleDto).ToArray() ?? Array.Empty<CatalogStateRule>()
                    };
                case CatalogEntityType.Metric:
                    return new CatalogMetricResult
                    {
                        ValuePath = result.Metric?.ValuePath,
                        Zones = result.Metric?.Zones?.Select(zone => new CatalogMetricZone { Type = zone.Type }).ToArray() ?? Array.Empty<CatalogMetricZone>(),
                        Thresholds = result.Metric?.Thresholds?.Select(FromMetricThresholdDto).ToArray() ?? Array.Empty<CatalogMetricThreshold>(),
                        Format = FromMetricFormatDto(result.Metric?.Format)
                    };
                case CatalogEntityType.TableauAsset:
                    var tableau = result.TableauAsset;
                    return new CatalogTableauAssetResult
                    {
                        ConnectorName = tableau?.ConnectorName,
                        ProjectId = tableau?.ProjectId,
                        ProjectName = tableau?.ProjectName,
                        WorkbookId = tableau?.WorkbookId,
                        WorkbookName = tableau?.WorkbookName,
                        ViewId = tableau?.ViewId,
                        ViewName = tableau?.ViewName,
                        Filters = tableau?.Filters?.Select(f => new TableauFilter
                        {
                            Name = f.Name,
                            Value = f.Value,
                            MultipleValues = f.MultipleValues,
                            Separator = f.Separator,
                            TypeHint = Enum.TryParse<TableauFilter.FilterTypeHint>(f.TypeHint, true, out var typeHint) ? typeHint : TableauFilter.FilterTypeHint.TextOrNumber
                        }).ToArray() ?? Array.Empty<TableauFilter>()
                    };
                case CatalogEntityType.PowerBiAsset:
                    var powerBi = result.PowerBiAsset;
                    return new CatalogPowerBiAssetResult
                    {
                        ConnectorName = powerBi?.ConnectorName,
                        TargetType = Enum.TryParse<CatalogPowerBiAssetResult.AssetTargetType>(powerBi?.TargetType, true, out var targetType) ? targetType : default,
                        ReportId = powerBi?.ReportId,
                        ReportName = powerBi?.ReportName,
                        DashboardId = powerBi?.DashboardId,
                        DashboardName = powerBi?.DashboardName,
                        UseWorkspace = powerBi?.UseWorkspace ?? false,
                        WorkspaceId = powerBi?.WorkspaceId,
                        WorkspaceName = powerBi?.WorkspaceName,
                        Filters = powerBi?.Filters?.Select(f => new PowerBiFilter
                        {
                            Name = f.Name, Value = f.Value, MultipleValues = f.MultipleValues, Separator = f.Separator
                        }).ToList() ?? new()
                    };
                default:
                    return null;
            }
        }
    }
}
