using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Exceptions;
using Morph.DataDrivers.ExtendedMorphSdk.Model;


/// <summary>
/// The reading side of the catalog entity mapping (the reverse of the AsDto methods): a directory, and an
/// item with its result, commands, modules and metadata.
/// </summary>
internal static partial class CatalogDtoMapper
{
    private static CatalogDirectory AsCatalogDirectory( CatalogEntityDto dto )
    {
        return AsCatalogItem<CatalogDirectory>( dto );
    }

    private static CatalogItem AsCatalogItem( CatalogEntityDto dto )
    {
        var item = AsCatalogItem<CatalogItem>( dto );
        var resultType = ParseResultType( dto.Result?.TypeCode );
        item.ResultType = resultType;
        item.Result = AsModel( dto.Result, resultType );
        if( item.Result is ComputedResultBase computed )
        {
            computed.ProjectPath = dto.ProjectPath;
        }

        item.Description = dto.ShortDescription ?? String.Empty;
        item.LongDescription = dto.LongDescription ?? String.Empty;
        item.IconName = dto.Icon ?? String.Empty;
        item.Fields = AsModel( dto.Metadata ?? Array.Empty<CatalogMetadataEntityDto>() );
        item.AnalysisView = AsModelAnalysisView( dto.AnalysisViewXML );
        item.Configuration = AsModelConfiguration( dto.Configuration );
        item.RelatedItems = ( dto.RelatedItems ?? Array.Empty<CatalogRelatedEntityDto>() ).Select( MapRelatedItem ).ToList();
        item.ModuleInfo = AsModel( dto.ModuleInfo );
        item.ComputedMetric = MapComputedMetric( dto.ComputedMetric );
        item.ComputedState = MapComputedState( dto.ComputedState );
        var parameterNames = new StringCollection();
        foreach( var name in dto.ParameterNames ?? Array.Empty<String>() )
        {
            parameterNames.Add( name );
        }

        item.ParameterNames = parameterNames;

        // Each command goes to the list of its kind (MapCatalogItemToDto sends the three lists as one).
        var commands = ( dto.Commands ?? Array.Empty<CatalogItemCommandDto>() ).Select( AsModel ).ToList();
        item.RowCommands = commands.OfType<CatalogItemRowCommand>().ToList();
        item.ColumnCommands = commands.OfType<CatalogItemColumnCommand>().ToList();
        item.GeneralCommands = commands.OfType<CatalogItemGeneralCommand>().ToList();
        return item;
    }

    /// <summary>
    /// An entity that could not be read: its common fields, an unknown result that keeps the server's type
    /// code, and the reason as its description.
    /// </summary>
    private static CatalogItem AsCatalogItem( CatalogEntityDto dto, String error )
    {
        var item = AsCatalogItem<CatalogItem>( dto );
        item.Result = new UnknownCatalogResult() { TypeCode = dto.Result?.TypeCode ?? String.Empty };
        item.Description = error ?? String.Empty;
        item.IconName = dto.Icon ?? String.Empty;
        return item;
    }

    private static CatalogResultBase? AsModel( CatalogResultDto? dto, CatalogResultType resultType )
    {
        var result = CatalogResultBase.Create( resultType );
        if( dto is null )
        {
            return result;
        }

        switch( result )
        {
            case DatabaseQueryResult dqr:
                dqr.Query = AsModel( dto.DatabaseQuery );
                break;
            case DatasetResult ds:
                ds.FilePath = dto.StaticDatasetFileName;
                break;
            case FileResult f:
                f.FilePath = dto.StaticFileName;
                f.Source = ParseStaticFileSource( dto.StaticFileSource );
                f.ConnectorName = dto.StaticFileConnectorName;
                break;
            case FolderResult fo:
                fo.FolderPath = dto.StaticFolderName;
                fo.Source = ParseStaticFolderSource( dto.StaticFolderSource );
                fo.ConnectorName = dto.StaticFolderConnectorName;
                break;
            case UrlResult u:
                u.Url = dto.StaticUri;
                break;
            case MetricResult m when dto.Metric is not null:
                m.ValuePath = dto.Metric.ValuePath;
                m.Thresholds = dto.Metric.Thresholds?.Select( AsModel ).ToList();
                m.Zones = dto.Metric.Zones?.Select( AsModel ).ToList();
                m.Format = MapFormatToItem( dto.Metric.Format );
                break;
            case StateResult s when dto.State is not null:
                s.ValuePath = dto.State.ValuePath;
                s.Rules = dto.State.Rules?.Select( AsModel ).ToList();
                break;
            case TableauAssetResult tr when dto.TableauAsset is not null:
                var tableau = dto.TableauAsset;
                tr.ConnectorName = tableau.ConnectorName;
                tr.ProjectId = tableau.ProjectId;
                tr.ProjectName = tableau.ProjectName;
                tr.WorkbookId = tableau.WorkbookId;
                tr.WorkbookName = tableau.WorkbookName;
                tr.ViewId = tableau.ViewId;
                tr.ViewName = tableau.ViewName;
                tr.Filters = tableau.Filters?.Select( f => new TableauAssetFilter()
                                                          {
                                                              Name = f.Name,
                                                              Value = f.Value,
                                                              MultipleValues = f.MultipleValues,
                                                              Separator = f.Separator,
                                                              TypeHint = ParseTableauHint( f.TypeHint ),
                                                          } ).ToList();
                break;
            case PowerBiAssetResult pr when dto.PowerBiAsset is not null:
                var powerBi = dto.PowerBiAsset;
                pr.ConnectorName = powerBi.ConnectorName;
                pr.TargetType = ParsePowerBiTarget( powerBi.TargetType );
                pr.ReportId = powerBi.ReportId;
                pr.ReportName = powerBi.ReportName;
                pr.DashboardId = powerBi.DashboardId;
                pr.DashboardName = powerBi.DashboardName;
                pr.UseWorkspace = powerBi.UseWorkspace;
                pr.WorkspaceId = powerBi.WorkspaceId;
                pr.WorkspaceName = powerBi.WorkspaceName;
                pr.Filters = powerBi.Filters?.Select( f => new PowerBiAssetFilter()
                                                           {
                                                               Name = f.Name,
                                                               Value = f.Value,
                                                               MultipleValues = f.MultipleValues,
                                                               Separator = f.Separator,
                                                           } ).ToList();
                break;
            case UnknownCatalogResult unknown:
                unknown.TypeCode = dto.TypeCode ?? String.Empty;
                break;
        }

        return result;
    }
}
