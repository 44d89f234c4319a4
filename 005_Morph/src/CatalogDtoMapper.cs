/*
 * Translates between the catalog domain model and the DTOs exchanged with the backend, in both
 * directions. Outbound, MapCatalogItemToDto fills a CatalogEntityDto with the fields every entity
 * shares, then branches on directory versus item. The item path fans out through overloaded AsDto
 * helpers for commands, options, parameter mappings, results, metrics, states and metadata fields,
 * turning enums into fixed string codes. Inbound, the Parse, Map and AsModel helpers turn those
 * codes back into enums and model objects; some fall back to an Unknown or default value for
 * unrecognised codes, while others throw DtoMappingException or ArgumentOutOfRangeException. The
 * class holds no state, and every method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Exceptions;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.CSContracts.Analysis;
using Morph.Converters.Query;


internal static partial class CatalogDtoMapper
{
    /// <summary>
    /// Maps a catalog item to a DTO
    /// </summary>
    /// <param name="item">A catalog item object</param>
    /// <param name="parentId">ID of the parent directory</param>
    /// <returns>A catalog entity DTO</returns>
    public static CatalogEntityDto MapCatalogItemToDto( CatalogItemBase item, Guid? parentId )
    {
        // A null item throws before any DTO is built, so the caller gets ArgumentNullException
        // rather than a NullReferenceException from the property reads below.
        if( item is null )
        {
            throw new ArgumentNullException( nameof(item) );
        }

        // An explicit parentId wins over the item's own ParentId. When both are null the DTO gets
        // Guid.Empty, which AsCatalogItem<T> turns back into a null ParentId on the way in.
        var dto = new CatalogEntityDto()
                  {
                      Id = item.Id, ParentId = parentId ?? item.ParentId.GetValueOrDefault(), DisplayName = item.Name,
                      FullPath = item.FullPath, LastEditedBy = item.LastEditedBy, CreatedBy = item.CreatedBy,
                  };
        // Only two subtypes are handled. A CatalogItemBase of any other runtime type ends in
        // DtoMappingException naming that type, after the shared fields above have already been
        // copied.
        switch( item )
        {
            case CatalogDirectory:
                return AsDto( dto );
            // Items go through the two-argument overload, which adds descriptions, metadata,
            // commands and the result payload on top of the shared fields.
            case CatalogItem catalogItem:
                return AsDto( dto, catalogItem );
            default:
                throw new DtoMappingException( $"Unexpected '{item.GetType()}' encountered" );
        }
    }
    
    /// <summary>
    /// Fills a catalog entity DTO with metadata from a directory
    /// </summary>
    /// <param name="dto">The DTO to fill</param>
    /// <returns>The filled DTO</returns>
    private static CatalogEntityDto AsDto(
        CatalogEntityDto dto )
    {
        // Directories carry no result payload, only the type code "Directory", which
        // MapEntityDtoToItem checks on the way back to send the DTO to AsCatalogDirectory instead
        // of AsCatalogItem.
        dto.Result = new CatalogResultDto {TypeCode = "Directory"};
        return dto;
    }

    /// <summary>
    /// Fills a catalog entity DTO with metadata from a catalog item
    /// </summary>
    /// <param name="dto">The DTO to fill</param>
    /// <param name="catalogItem">The catalog item to use as the data source</param>
    /// <returns>The filled DTO</returns>
    private static CatalogEntityDto AsDto(
        CatalogEntityDto dto, CatalogItem catalogItem )
    {
        dto.ShortDescription = catalogItem.Description;
        // Only results deriving from ComputedResultBase carry a project path. Any other result, or
        // a null one, leaves ProjectPath null.
        dto.ProjectPath = ( catalogItem.Result as ComputedResultBase )?.ProjectPath;
        dto.Icon = catalogItem.IconName;
        dto.LongDescription = catalogItem.LongDescription;
        // Resolves to the FieldCollection overload, which gives null rather than an empty array
        // when the item has no fields.
        dto.Metadata = AsDto( catalogItem.Fields );
        // A null analysis view leaves AnalysisViewXML null; otherwise the XElement returned by
        // Save("view") is stored as its string form. Configuration below follows the same pattern
        // without a name argument.
        dto.AnalysisViewXML = catalogItem.AnalysisView?.Save( "view" )?.ToString();
        // Related items are reduced to their IDs. A null collection becomes an empty array, so
        // RelatedEntities is never null.
        dto.RelatedEntities = catalogItem.RelatedItems?.Select( r => r.Id )?.ToArray() ?? Array.Empty<Guid>();
        dto.Configuration = catalogItem.Configuration?.Save()?.ToString();

        // Each of the three command lists is upcast to the common base and replaced by an empty
        // sequence when null, so the Union below never receives a null source.
        var rowCommands = catalogItem.RowCommands?.Cast<CatalogItemCommandBase>()
                          ?? Array.Empty<CatalogItemCommandBase>();
        var columnCommands = catalogItem.ColumnCommands?.Cast<CatalogItemCommandBase>()
                             ?? Array.Empty<CatalogItemCommandBase>();
        var generalCommands = catalogItem.GeneralCommands?.Cast<CatalogItemCommandBase>()
                              ?? Array.Empty<CatalogItemCommandBase>();
        // Union keeps first-seen order, row commands first, then column, then general, and drops
        // any command equal under default equality to one already taken, so an object present in
        // two lists is emitted once.
        var commands =
            rowCommands
                .Union( columnCommands )
                .Union( generalCommands )
                .ToArray();

        // Each command is mapped through the null-checking overload, which passes the item's own
        // Id on as the command's ParentId.
        dto.Commands = commands.Select( c => AsDto( c, catalogItem ) ).ToArray();
        dto.ParameterNames = catalogItem.ParameterNames?.ToArray();
        // Filled last. It throws ArgumentOutOfRangeException for a null result or a result type
        // the result switch does not list, so the whole mapping fails in that case.
        dto.Result = AsDto( catalogItem );

        return dto;
    }
    /// <summary>
    /// Maps a catalog item command to a DTO. Version one where the target it specified via the enclosing catalog item
    /// </summary>
    /// <param name="cmd">The command object</param>
    /// <param name="enclosingCatalogItem">The catalog item that enclosed the command</param>
    /// <returns>The maped command DTO</returns>
    private static CatalogItemCommandDto AsDto(
        CatalogItemCommandBase       cmd,
        CatalogItem enclosingCatalogItem )
    {
        // Both arguments are checked here because MapCommandToDto dereferences cmd and only
        // receives the item's Id.
        if( cmd is null )
        {
            throw new ArgumentNullException( nameof(cmd) );
        }

        if( enclosingCatalogItem is null )
        {
            throw new ArgumentNullException( nameof(enclosingCatalogItem) );
        }

        return MapCommandToDto( cmd, enclosingCatalogItem.Id );
    }
    
    /// <summary>
    /// Maps a catalog item command to a DTO. Version two where the target is specified with a Guid
    /// </summary>
    /// <param name="cmd">The command object</param>
    /// <param name="parentId">The Guid of the parent entity (mainly relevant)</param>
    /// <returns>The maped command DTO</returns>
    public static CatalogItemCommandDto MapCommandToDto(
        CatalogItemCommandBase cmd,
        Guid                         parentId )
    {
        // The target is split into a text value and a type code in one call. For example, a
        // CatalogItem target with ItemId set gives the GUID in "D" form (hyphenated, no braces)
        // paired with "Item".
        var targetParameters = AsDto( cmd.Target );
        var dto = new CatalogItemCommandDto()
                  {
                      Id = cmd.Id, EntityType = cmd.EntityTypeCode, ParentDirId = cmd.ParentDirId, Name = cmd.Name,
                      ParentId = parentId, Target = targetParameters.Target, TargetType = targetParameters.TargetType,
                      CommandType = AsCommandTypeDto( cmd ),
                  };
        // Known actions map to their fixed names. An Unknown action falls back to the raw code
        // kept in UnknownActionCode, or to the literal "Unknown" when that is null, so a code
        // AsModelActionType did not recognise survives a round trip unchanged.
        dto.Action = cmd.Action != CatalogItemCommandActionType.Unknown
            ? AsDto( cmd.Action )
            : cmd.UnknownActionCode ?? "Unknown";
        dto.Options = AsDto( cmd );
        // A null Parameters collection leaves ParameterMapping null; each present parameter goes
        // through the CommandParameter overload.
        dto.ParameterMapping = cmd
                              .Parameters
                              ?.Select( AsDto )
                              .ToArray();

        return dto;
    }
    /// <summary>
    /// Returns a tuple so one switch yields both wire fields. A CatalogItem target without ItemId
    /// gives a null Target text. Any target type other than the two listed throws.
    /// </summary>
    private static (string? Target, string TargetType) AsDto( CatalogItemCommandTargetDefinition target )
    {
        switch( target.TargetType )
        {
            case CatalogItemCommandTargetType.CatalogItem:
                return ( target.ItemId?.ToString( "D" ), "Item" );
            case CatalogItemCommandTargetType.MorphCommand:
                return ( target.ModuleName, "Command" );
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    /// <summary>
    /// Mirrors AsModelActionType for the eight named actions. Unknown is not listed and throws
    /// here, which is why MapCommandToDto tests for it before calling.
    /// </summary>
    private static string AsDto( CatalogItemCommandActionType action )
    {
        switch( action )
        {
            case CatalogItemCommandActionType.Run:
                return "Run";
            case CatalogItemCommandActionType.Open:
                return "Open";
            case CatalogItemCommandActionType.Download:
                return "Download";
            case CatalogItemCommandActionType.Send:
                return "Send";
            case CatalogItemCommandActionType.Copy:
                return "Copy";
            case CatalogItemCommandActionType.Move:
                return "Move";
            case CatalogItemCommandActionType.Delete:
                return "Delete";
            case CatalogItemCommandActionType.RunNext:
                return "RunNext";
            default:
                throw new ArgumentOutOfRangeException( nameof(action), action, null );
        }
    }
    
    /// <summary>
    /// The type tests produce the wire codes "column", "general" and "row" that AsModel switches on
    /// when reading commands back. A command of any other subtype throws.
    /// </summary>
    private static string AsCommandTypeDto( CatalogItemCommandBase cmd )
    {
        if( cmd is CatalogItemColumnCommand )
        {
            return "column";
        }
        else if( cmd is CatalogItemGeneralCommand )
        {
            return "general";
        }
        else if( cmd is CatalogItemRowCommand )
        {
            return "row";
        }
        else
        {
            throw new ArgumentOutOfRangeException( $"Unknown 'CommandType'" );
        }
    }

    /// <summary>
    /// The parameter must carry a Value object. Its text becomes Contents and its value type
    /// becomes the Source code.
    /// </summary>
    private static CatalogItemCommandParameterMappingDto AsDto(
        CommandParameter cparams )
    {
        return new CatalogItemCommandParameterMappingDto()
               {
                   ParameterName = cparams.ParameterName,
                   Value = new CatalogItemCommandValueMappingDto()
                           {
                               Contents = cparams.Value.Value, Source = AsDto( cparams.Value.Type ),
                           },
               };
    }
    
    /// <summary>
    /// The three codes produced here are the only ones accepted by the
    /// CatalogItemCommandValueMappingDto overload of AsModel; any other enum value throws.
    /// </summary>
    private static string AsDto( CommandParameterValueType commandParameterValueType )
    {
        switch( commandParameterValueType )
        {
            case CommandParameterValueType.Text:
                return "Text";
            case CommandParameterValueType.ProjectParameter:
                return "ProjectParameter";
            case CommandParameterValueType.CatalogParameter:
                return "CatalogParameter";
            default:
                throw new ArgumentOutOfRangeException( nameof(commandParameterValueType),
                    commandParameterValueType, null );
        }
    }

    /// <summary>
    /// Settings common to all commands are copied first. Only column commands add a separator,
    /// written as text by TextSeparator and read back by TextSeparatorFromString in AsModel.
    /// </summary>
    private static CatalogItemCommandOptionsDto AsDto( CatalogItemCommandBase cmd )
    {
        var dto = new CatalogItemCommandOptionsDto()
                  {
                      AlwaysPromptForParameters = cmd.AlwaysPromptForParameters,
                      ReloadOnCompletion = cmd.ReloadOnCompletion,
                  };
        switch( cmd )
        {
            case CatalogItemColumnCommand columnCommand:
                dto.ColumnValueSeparator = TextSeparator.TextSeparatorToString(
                    columnCommand.ColumnValuesSeparator.SeparatorType, columnCommand.ColumnValuesSeparator.CustomSeparator
                );
                break;
            case CatalogItemGeneralCommand:
            case CatalogItemRowCommand:
                break;
            default:
                throw new ArgumentOutOfRangeException( $"Unknown 'CommandType'" );
        }
        return dto;
    }

    /// <summary>
    /// TypeCode comes from ResultType while the extra payload depends on the runtime type of
    /// Result; the two are read independently. A null Result matches no type pattern and reaches
    /// the default throw, as does any unlisted result type.
    /// </summary>
    private static CatalogResultDto AsDto( CatalogItem item )
    {
        var dto = new CatalogResultDto() {TypeCode = GetResultTypeName( item.ResultType )};
        switch( item.Result )
        {
            // These result kinds carry nothing beyond the type code, so no payload field is set.
            case ComputedDatasetResult _: // Computed
            case TransformerResult _:
            case WorkflowResult _:
            case ExporterResult _:
                // No extra data
                break;
            case ComputedFileResult cr: // Computed
                dto.ComputedFile = AsDto( cr );
                break;
            case ComputedUrlResult curi:
                dto.ComputedUri = AsDto( curi );
                break;
            case DatabaseQueryResult dqr:
                dto.DatabaseQuery = AsDto( dqr );
                break;
            case DatasetResult ds:
                // Static results copy their stored path; file and folder results also carry a
                // source code and connector name, produced by the Get*SourceName helpers that the
                // Parse*Source methods reverse.
                dto.StaticDatasetFileName = ds.FilePath;
                break;
            case FileResult f:
                dto.StaticFileName = f.FilePath;
                dto.StaticFileSource = GetStaticFileSourceName( f.Source );
                dto.StaticFileConnectorName = f.ConnectorName;
                break;
            case FolderResult fo:
                dto.StaticFolderName = fo.FolderPath;
                dto.StaticFolderSource = GetStaticFolderSourceName( fo.Source );
                dto.StaticFolderConnectorName = fo.ConnectorName;
                break;
            case UrlResult u:
                dto.StaticUri = u.Url;
                break;
            case MetricResult m:
                // The metric and state builders return null for null input, but the pattern match
                // has already ruled that out here.
                dto.Metric = AsDto( m );
                break;
            case StateResult s:
                dto.State = AsDto( s );
                break;
            // Tableau filters are copied one by one, each type hint turned into its string code by
            // GetTableauHintName. A null filter list stays null.
            case TableauAssetResult tr:
                dto.TableauAsset = new TableauAssetDto()
                                   {
                                       ConnectorName = tr.ConnectorName,
                                       ProjectId = tr.ProjectId,
                                       ProjectName = tr.ProjectName,
                                       WorkbookId = tr.WorkbookId,
                                       WorkbookName = tr.WorkbookName,
                                       ViewId = tr.ViewId,
                                       ViewName = tr.ViewName,
                                       Filters = tr.Filters?.Select(f => new TableauAssetFilterDto
                                       {
                                           Name = f.Name,
                                           Value = f.Value,
                                           MultipleValues = f.MultipleValues,
                                           Separator = f.Separator,
                                           TypeHint = GetTableauHintName( f.TypeHint )
                                       }).ToArray(),
                                   };
                break;

            case PowerBiAssetResult pr:
                // The target is written as "Report" or "Dashboard". Filters are copied without a
                // type hint, unlike Tableau filters; a null filter list stays null.
                dto.PowerBiAsset = new PowerBiAssetDto()
                                   {
                                       ConnectorName = pr.ConnectorName,
                                       TargetType = GetPowerBiTargetName( pr.TargetType ),
                                       
                                       ReportId = pr.ReportId,
                                       ReportName = pr.ReportName,
                                       DashboardId = pr.DashboardId,
                                       DashboardName = pr.DashboardName,
                                       UseWorkspace = pr.UseWorkspace,
                                       WorkspaceId = pr.WorkspaceId,
                                       WorkspaceName = pr.WorkspaceName,
                                       Filters = pr.Filters?.Select(f => new PowerBiAssetFilterDto
                                        {
                                            Name = f.Name,
                                            Value = f.Value,
                                            MultipleValues = f.MultipleValues,
                                            Separator = f.Separator
                                        }).ToArray(),
                                   };
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return dto;
    }
    /// <summary>
    /// Maps a computed metric to a DTO
    /// </summary>
    private static CatalogMetricDto AsDto( MetricResult metric )
    {
        // A null metric maps to null instead of throwing.
        if( metric is null )
        {
            return null;
        }

        // Thresholds and zones resolve to the MetricThresholdDefinition and CatalogMetricZone
        // overloads. Null lists stay null, while a threshold of Unknown type or a zone of Unknown
        // value throws from inside this call.
        var dto = new CatalogMetricDto()
                  {
                      ValuePath = metric.ValuePath,
                      Thresholds = metric.Thresholds?.Select( AsDto )?.ToArray(),
                      Zones = metric.Zones?.Select( AsDto )?.ToArray(),
                      Format = MapMetricFormat( metric.Format ),
                  };
        return dto;
    }

    /// <summary>
    /// Enum-typed settings are written with ToString, which gives the member name for a defined
    /// value. MapFormatToItem parses those names back and falls back to defaults for any it cannot
    /// parse.
    /// </summary>
    public static CatalogMetricFormatDto MapMetricFormat( MetricFormatDefinition format )
    {
        if( format is null )
        {
            return null;
        }

        var dto = new CatalogMetricFormatDto()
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
                      NumberCustomPostfix = format.NumberCustomPostfix,
                  };

        return dto;
    }

    /// <summary>
    /// Each of the three known zones maps to its name. Any other value, including
    /// CatalogMetricZone.Unknown, throws.
    /// </summary>
    private static CatalogMetricZoneDto AsDto( CatalogMetricZone zone )
    {
        switch( zone )
        {
            case CatalogMetricZone.Good:
                return new CatalogMetricZoneDto() {Type = "Good"};
            case CatalogMetricZone.Bad:
                return new CatalogMetricZoneDto() {Type = "Bad"};
            case CatalogMetricZone.Neutral:
                return new CatalogMetricZoneDto() {Type = "Neutral"};
            default:
                throw new ArgumentOutOfRangeException( nameof(zone), zone, null );
        }
    }

    /// <summary>
    /// A null rule maps to null. The predicate is written by enum name and parsed back
    /// case-insensitively by the CatalogStateRuleDto overload of AsModel.
    /// </summary>
    private static CatalogStateRuleDto AsDto( CatalogStateRule rule )
    {
        if( rule is null )
        {
            return null;
        }

        return new CatalogStateRuleDto()
               {
                   Predicate = rule.Predicate.ToString(),
                   Value = rule.Value,
                   MeaningKey = rule.MeaningKey,
               };
    }
    /// <summary>
    /// A fixed threshold sets only Value and a shared-memory threshold only ValuePath. The inbound
    /// AsModel checks ValuePath first and Value second, so each form comes back as the same
    /// threshold type.
    /// </summary>
    private static CatalogMetricThresholdDto AsDto( MetricThresholdDefinition threshold )
    {
        if( threshold is null )
        {
            throw new ArgumentNullException( nameof(threshold) );
        }

        switch( threshold.ThresholdType )
        {
            case CatalogMetricThresholdType.Fixed:
                return new CatalogMetricThresholdDto() {Value = threshold.FixedValue};
            case CatalogMetricThresholdType.SharedMemory:
                return new CatalogMetricThresholdDto() {ValuePath = threshold.ValuePath};
            case CatalogMetricThresholdType.Unknown:
                throw new ArgumentOutOfRangeException( nameof(threshold.ThresholdType), threshold.ThresholdType, null );
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Each rule goes through the CatalogStateRule overload, so a null rule in the list becomes a
    /// null entry rather than an error.
    /// </summary>
    private static CatalogStateDto AsDto( StateResult state )
    {
        if( state is null )
        {
            return null;
        }

        var dto = new CatalogStateDto()
                  {
                      ValuePath = state.ValuePath,
                      Rules = state.Rules?.Select( AsDto )?.ToArray(),
                  };
        return dto;
    }

    private static CatalogComputedResultDto AsDto( ComputedUrlResult cr )
    {
        return new CatalogComputedResultDto();
    }

    /// <summary>
    /// Both the result and its Query must be present. The query is stored as the text of the
    /// XElement returned by Save("query"), which the CatalogDatabaseQueryDto overload of AsModel
    /// parses back.
    /// </summary>
    private static CatalogDatabaseQueryDto AsDto( DatabaseQueryResult dq )
    {
        if( dq is null )
        {
            throw new ArgumentNullException( nameof(dq) );
        }

        if( dq.Query is null )
        {
            const String message = "Cannot produce a DTO when Query is null";
            throw new Exception( message );
        }

        return new CatalogDatabaseQueryDto()
               {
                   Body = dq.Query.Save( "query" )
                            .ToString(),
               };
    }

    private static CatalogComputedResultDto AsDto( ComputedFileResult cr )
    {
        return new CatalogComputedResultDto();
    }

    /// <summary>
    /// Role and type are written by enum name. AsModelFieldDataRole and AsModelFieldDataType parse
    /// them case-insensitively and throw DtoMappingException on names they do not recognise.
    /// </summary>
    private static CatalogMetadataEntityDto AsDto( Field field )
    {
        if( field is null )
        {
            throw new ArgumentNullException( nameof(field) );
        }

        return new CatalogMetadataEntityDto()
               {
                   Name = field.FieldName, Description = field.Description, DataRole = field.DataRole.ToString(),
                   DataType = field.DataType.ToString(), IsOptional = field.IsOptional,
               };
    }

    /// <summary>
    /// These codes must match the cases in ParseResultTypeNullable and MapEntityDtoToItem. Five
    /// differ from the enum names: StaticFile is "File", RemoteFolder is "Folder", StaticUrl is
    /// "Url", TableauAsset is "Tableau" and PowerBiAsset is "PowerBi". Any value not listed throws.
    /// </summary>
    public static String GetResultTypeName( CatalogResultType type )
    {
        switch( type )
        {
            case CatalogResultType.Dataset:
                return "Dataset";
            case CatalogResultType.TelvoTraset:
                return "TelvoTraset";
            case CatalogResultType.WebAPI:
                return "WebAPI";
            case CatalogResultType.Metric:
                return "Metric";
            case CatalogResultType.ComputedFile:
                return "ComputedFile";
            case CatalogResultType.ComputedUrl:
                return "ComputedUrl";
            case CatalogResultType.DatabaseQuery:
                return "DatabaseQuery";
            case CatalogResultType.StaticFile:
                return "File";
            case CatalogResultType.RemoteFolder:
                return "Folder";
            case CatalogResultType.StaticUrl:
                return "Url";
            case CatalogResultType.State:
                return "State";
            case CatalogResultType.VideoLesson:
                return "VideoLesson";
            case CatalogResultType.TableauAsset:
                return "Tableau";
            case CatalogResultType.PowerBiAsset:
                return "PowerBi";
            case CatalogResultType.Transformer:
                return "Transformer";
            default:
                throw new ArgumentOutOfRangeException( nameof(type), type, null );
        }
    }

    /// <summary>
    /// ConnectionString is sent as "LocalAbsolutePath". ParseStaticFileSource reverses this and
    /// also maps any unrecognised code to ConnectionString.
    /// </summary>
    public static String GetStaticFileSourceName( StaticFileResultSource source )
    {
        switch( source )
        {
            case StaticFileResultSource.ConnectionString:
                return "LocalAbsolutePath";
            case StaticFileResultSource.ConnectorName:
                return "ConnectorName";
            default:
                throw new ArgumentOutOfRangeException( nameof(source), source, null );
        }
    }
    /// <summary>
    /// Same codes as the static file source, so both parsers share the "LocalAbsolutePath" and
    /// "ConnectorName" vocabulary.
    /// </summary>
    public static String GetStaticFolderSourceName( StaticFolderResultSource source )
    {
        switch( source )
        {
            case StaticFolderResultSource.ConnectionString:
                return "LocalAbsolutePath";
            case StaticFolderResultSource.ConnectorName:
                return "ConnectorName";
            default:
                throw new ArgumentOutOfRangeException( nameof(source), source, null );
        }
    }

    /// <summary>
    /// Creates catalog related entity info from the DTO
    /// </summary>
    /// <param name="dto">The source DTO object</param>
    /// <returns>The related entity info object</returns>
    public static CatalogRelatedItemInfo MapRelatedItem( CatalogRelatedEntityDto dto )
    {
        // A blank ResultTypeCode gives a null ResultType. Because skipErrors is true, "Directory"
        // and unknown codes also give null instead of throwing.
        var info = new CatalogRelatedItemInfo()
                              {
                                  IconName = dto.Icon, Id = dto.Id, Name = dto.Name, Description = dto.ShortDescription,
                                  ResultType = String.IsNullOrWhiteSpace( dto.ResultTypeCode )
                                      ? null : ParseResultTypeNullable( dto.ResultTypeCode, true ),
                              };
        return info;
    }

    /// <summary>
    /// Options must be present because every branch reads it; its absence is reported as
    /// DtoMappingException so that MapEntityDtoToItem-style callers can treat it as a mapping
    /// error.
    /// </summary>
    private static CatalogItemCommandBase AsModel( CatalogItemCommandDto dto )
    {
        if( dto is null )
        {
            throw new ArgumentNullException( nameof(dto) );
        }

        if( dto.Options is null )
        {
            const String message = "Corrupted 'Options' parameter";
            throw new DtoMappingException( message );
        }

        CatalogItemCommandBase cmd;
        // Matching is exact. "general" and "rowcommand" both build a general command, but
        // MapCommandToDto only writes "general", so a "rowcommand" entry comes back out as
        // "general".
        switch( dto.CommandType )
        {
            case "row":
                // A missing ReloadOnCompletion becomes false in every branch.
                cmd = new CatalogItemRowCommand()
                      {
                          AlwaysPromptForParameters = dto.Options.AlwaysPromptForParameters,
                          ReloadOnCompletion = dto.Options.ReloadOnCompletion.GetValueOrDefault(),
                      };
                break;
            case "general":
            case "rowcommand":
                cmd = new CatalogItemGeneralCommand()
                      {
                          AlwaysPromptForParameters = dto.Options.AlwaysPromptForParameters,
                          ReloadOnCompletion = dto.Options.ReloadOnCompletion.GetValueOrDefault(),
                      };
                break;
            case "column":
                var columnCommand = new CatalogItemColumnCommand()
                                    {
                                        AlwaysPromptForParameters = dto.Options.AlwaysPromptForParameters,
                                        ReloadOnCompletion = dto.Options.ReloadOnCompletion.GetValueOrDefault(),
                                    };
                // The separator text is only read for column commands and is parsed by
                // TextSeparator.TextSeparatorFromString.
                columnCommand.ColumnValuesSeparator = TextSeparator.TextSeparatorFromString(
                    dto.Options.ColumnValueSeparator
                );
                cmd = columnCommand;
                break;
            default:
                throw new DtoMappingException( "Unknown command type: " + dto.CommandType );
        }

        cmd.Id = dto.Id;
        // A missing entity type defaults to "MorphCommand".
        cmd.EntityTypeCode = dto.EntityType ?? "MorphCommand";
        cmd.ParentDirId = dto.ParentDirId;
        cmd.Name = dto.Name;
        cmd.Action = AsModelActionType( dto.Action );
        // Must follow the Action assignment. For example, "Share" gives Action Unknown and keeps
        // "Share" in UnknownActionCode, while "Run" leaves it null; MapCommandToDto later writes
        // the kept code back out.
        cmd.UnknownActionCode = cmd.Action is CatalogItemCommandActionType.Unknown ? dto.Action : null;
        // An "Item" target must hold GUID text, otherwise Guid.Parse throws FormatException, or
        // ArgumentNullException when the text is null.
        cmd.Target = AsModel( dto.Target, dto.TargetType );
        cmd.Parameters = AsModel( dto.ParameterMapping );

        return cmd;
    }

    /// <summary>
    /// A null array gives an empty collection, so Parameters is set to an object even when the DTO
    /// has no mapping.
    /// </summary>
    private static CommandParameterCollection AsModel( CatalogItemCommandParameterMappingDto[] dtos )
    {
        var cmdParams = new CommandParameterCollection();
        if( dtos is null )
        {
            return cmdParams;
        }

        foreach( var dto in dtos )
        {
            cmdParams.Add( AsModel( dto.Value, dto.ParameterName ) );
        }

        return cmdParams;
    }

    /// <summary>
    /// The value mapping must be present. The (Exception)null cast selects the
    /// message-and-inner-exception constructor, so the text is the exception message rather than a
    /// parameter name.
    /// </summary>
    private static CommandParameter AsModel( CatalogItemCommandValueMappingDto dto, String paramName )
    {
        if( dto is null )
        {
            const String msg = "If a parameter mapping is present, the value cannot be null";
            throw new ArgumentNullException( msg, (Exception)null );
        }

        // The three Source codes mirror those written by the CommandParameterValueType overload of
        // AsDto. Any other code, including null, falls out of the switch to the throw below.
        switch( dto.Source )
        {
            case "Text":
                return new CommandParameter()
                       {
                           ParameterName = paramName, Value = new CommandParameterValue()
                                                              {
                                                                  Type = CommandParameterValueType.Text,
                                                                  Value = dto.Contents
                                                              },
                       };
            case "CatalogParameter":
                return new CommandParameter()
                       {
                           ParameterName = paramName, Value = new CommandParameterValue()
                                                              {
                                                                  Type = CommandParameterValueType.CatalogParameter,
                                                                  Value = dto.Contents
                                                              },
                       };
            case "ProjectParameter":
                return new CommandParameter()
                       {
                           ParameterName = paramName, Value = new CommandParameterValue()
                                                              {
                                                                  Type = CommandParameterValueType.ProjectParameter,
                                                                  Value = dto.Contents
                                                              },
                       };
        }

        throw new DtoMappingException( "Unknown command value type: " + dto.Source );
    }

    /// <summary>
    /// Creates a catalog item model from the DTO
    /// </summary>
    /// <param name="dto">The source DTO object</param>
    /// <returns>The catalog item object</returns>
    public static CatalogItemBase MapEntityDtoToItem( CatalogEntityDto dto )
    {
        if( dto is null )
        {
            throw new ArgumentNullException( nameof(dto) );
        }

        // A DtoMappingException raised during mapping is turned into a call that passes its
        // message along, so a malformed entity still yields an item; exceptions of other types
        // propagate to the caller.
        try
        {
            // Every listed result code goes to AsCatalogItem and only "Directory" goes to
            // AsCatalogDirectory. An unknown code is not rejected either; it is passed on with a
            // message naming it. A null Result or TypeCode reaches the default branch, and the
            // message then ends with an empty value.
            switch( dto.Result?.TypeCode )
            {
                case "Dataset":
                case "TelvoTraset":
                case "WebAPI":
                case "Metric":
                case "ComputedFile":
                case "ComputedUrl":
                case "DatabaseQuery":
                case "File":
                case "Folder":
                case "Url":
                case "State":
                case "VideoLesson":
                case "Tableau":
                case "PowerBi":
                case "Transformer":
                    return AsCatalogItem( dto );

                case "Directory":
                    return AsCatalogDirectory( dto );

                default:
                    return AsCatalogItem(
                        dto, "Unexpected 'Result.TypeCode'. Actual value: " + dto.Result?.TypeCode
                    );
            }
        }
        catch( DtoMappingException e )
        {
            return AsCatalogItem( dto, e.Message );
        }
    }

    /// <summary>
    /// Only "ConnectorName" is matched exactly; "LocalAbsolutePath", null and any other text all
    /// give ConnectionString.
    /// </summary>
    public static StaticFileResultSource ParseStaticFileSource( String backendCode )
    {
        switch( backendCode )
        {
            case "ConnectorName":
                return StaticFileResultSource.ConnectorName;
            case "LocalAbsolutePath":
            default:
                return StaticFileResultSource.ConnectionString;
        }
    }
    /// <summary>
    /// Follows ParseStaticFileSource: only "ConnectorName" is matched, everything else including
    /// null gives ConnectionString.
    /// </summary>
    public static StaticFolderResultSource ParseStaticFolderSource( String backendCode )
    {
        switch( backendCode )
        {
            case "ConnectorName":
                return StaticFolderResultSource.ConnectorName;
            case "LocalAbsolutePath":
            default:
                return StaticFolderResultSource.ConnectionString;
        }
    }

    public static CatalogResultType ParseResultType(
        String backendCode )
    {
        // skipErrors is false here, so "Directory" throws, while an unknown code such as "Foo"
        // gives CatalogResultType.Unknown.
        return ParseResultTypeNullable( backendCode, false ).GetValueOrDefault( CatalogResultType.Unknown );
    }

    /// <summary>
    /// Reverses the tuple-returning target AsDto. An unrecognised or null type code throws
    /// DtoMappingException, whose message refers to the field as 'command_type'.
    /// </summary>
    private static CatalogItemCommandTargetDefinition AsModel( String target, String targetType )
    {
        switch( targetType )
        {
            case "Item":
                return new CatalogItemCommandTargetDefinition()
                       {
                           TargetType = CatalogItemCommandTargetType.CatalogItem, ItemId = Guid.Parse( target ),
                       };
            case "Command":
                return new CatalogItemCommandTargetDefinition()
                       {
                           TargetType = CatalogItemCommandTargetType.MorphCommand, ModuleName = target,
                       };
            default:
                throw new DtoMappingException( "Unknown 'command_type' field value: " + targetType );
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "run" gives Unknown. The command AsModel then keeps
    /// the raw text next to the Unknown value.
    /// </summary>
    private static CatalogItemCommandActionType AsModelActionType( String action )
    {
        switch( action )
        {
            case "Run":
                return CatalogItemCommandActionType.Run;
            case "Open":
                return CatalogItemCommandActionType.Open;
            case "Download":
                return CatalogItemCommandActionType.Download;
            case "Send":
                return CatalogItemCommandActionType.Send;
            case "Copy":
                return CatalogItemCommandActionType.Copy;
            case "Move":
                return CatalogItemCommandActionType.Move;
            case "Delete":
                return CatalogItemCommandActionType.Delete;
            case "RunNext":
                return CatalogItemCommandActionType.RunNext;
            default:
                return CatalogItemCommandActionType.Unknown;
        }
    }

    /// <summary>
    /// Codes are matched case-sensitively, so "dataset" gives null. skipErrors only affects
    /// "Directory": when false a directory code throws, when true it gives null like any unknown
    /// code.
    /// </summary>
    public static CatalogResultType? ParseResultTypeNullable(
        String backendCode, Boolean skipErrors )
    {
        switch( backendCode )
        {
            case "Dataset":
                return CatalogResultType.Dataset;
            case "TelvoTraset":
                return CatalogResultType.TelvoTraset;
            case "WebAPI":
                return CatalogResultType.WebAPI;
            case "Metric":
                return CatalogResultType.Metric;
            case "ComputedFile":
                return CatalogResultType.ComputedFile;
            case "ComputedUrl":
                return CatalogResultType.ComputedUrl;
            case "DatabaseQuery":
                return CatalogResultType.DatabaseQuery;
            case "File":
                return CatalogResultType.StaticFile;
            case "Folder":
                return CatalogResultType.RemoteFolder;
            case "Url":
                return CatalogResultType.StaticUrl;
            case "State":
                return CatalogResultType.State;
            case "VideoLesson":
                return CatalogResultType.VideoLesson;
            case "Tableau":
                return CatalogResultType.TableauAsset;
            case "PowerBi":
                return CatalogResultType.PowerBiAsset;
            case "Transformer":
                return CatalogResultType.Transformer;
            case "Directory":
                if( !skipErrors )
                {
                    throw new ArgumentOutOfRangeException( nameof(backendCode), "A directory has no result type" );
                }

                return null;
            default:
                return null;
        }
    }

    /// <summary>
    /// Matched exactly, including the spaces in "Analysis View" and the command labels; "Command
    /// target" maps to Parameter_Value. Unknown text throws, with a null input shown as "(null)" in
    /// the message.
    /// </summary>
    public static CatalogSearchMatch ParseSearchMatch( String text )
    {
        switch( text )
        {
            case "URL":
                return CatalogSearchMatch.URL;
            case "Path":
                return CatalogSearchMatch.Path;
            case "DataSource":
                return CatalogSearchMatch.DataSource;
            case "Name":
                return CatalogSearchMatch.Name;
            case "Description":
                return CatalogSearchMatch.Description;
            case "LongDescription":
                return CatalogSearchMatch.LongDescription;
            case "Field":
                return CatalogSearchMatch.Field;
            case "Analysis View":
                return CatalogSearchMatch.AnalysisView;
            case "Query":
                return CatalogSearchMatch.Query;
            case "Command target":
                return CatalogSearchMatch.Parameter_Value;
            case "Command name":
                return CatalogSearchMatch.CommandName;
            case "Command parameter":
                return CatalogSearchMatch.CommandParameter;
            default:
                throw new DtoMappingException( $"Unexpected value of SearchHitDto.MatchedIn: {text ?? "(null)"}" );
        }
    }

    /// <summary>
    /// A null Items list gives an empty list. The results DTO itself must not be null, and one
    /// unrecognised MatchedIn value throws out of the whole call rather than skipping that hit.
    /// </summary>
    public static List<CatalogSearchResult> MapSearchResults(
        CatalogSearchResultsDto results )
    {
        var searchResults =
            results.Items?.Select(
                i =>
                {
                    var item = new CatalogSearchResult()
                               {
                                   EntityId = i.EntityId, DirectoryId = i.DirectoryId, DirectoryPath = i.DirectoryPath,
                                   ResultType = ParseResultTypeNullable( i.ResultTypeCode, true ),
                                   ComputedMetric = MapComputedMetric( i.Metric ), ComputedState = MapComputedState( i.State ),
                                   CatalogItemName = i.CatalogItemName, SearchHits = new List<CatalogSearchHit>(),
                               };
                    // A null hit list is treated as empty, so SearchHits is always an allocated
                    // list. Each hit is created with a reference back to its owning result.
                    foreach( var sh in ( i.SearchHits ?? new List<CatalogSearchHitDto>() ) )
                    {
                        item.SearchHits.Add(
                            new CatalogSearchHit( item )
                            {
                                Contents = sh.Contents, EndIndex = sh.EndIndex, MatchedIn = ParseSearchMatch( sh.MatchedIn ),
                                MetadataFieldName = sh.MetadataFieldName, StartIndex = sh.StartIndex,
                            } );
                    }

                    return item;
                }
            )?.ToList();

        return searchResults ?? new List<CatalogSearchResult>();
    }

    /// <summary>
    /// Copies only the fields every catalog entity shares. T needs a parameterless constructor so
    /// the concrete item type is created here.
    /// </summary>
    private static T AsCatalogItem<T>(
        CatalogEntityDto dto )
        where T : CatalogItemBase, new()
    {
        if( dto is null )
        {
            throw new ArgumentNullException( nameof(dto) );
        }

        var item = new T();
        item.Id = dto.Id;
        item.Name = dto.DisplayName;
        item.CreatedBy = dto.CreatedBy;
        item.LastEditedBy = dto.LastEditedBy;
        // A null UpdatedUTC leaves LastEdited null without calling the converter.
        item.LastEdited = dto.UpdatedUTC is null ? null : DtoMapperUtil.AsOptionalUtcToLocal( dto.UpdatedUTC );
        item.FullPath = dto.FullPath;
        // Guid.Empty counts as no parent, undoing the GetValueOrDefault applied by
        // MapCatalogItemToDto.
        item.ParentId = dto.ParentId == default(Guid) ? null : dto.ParentId;
        return item;
    }

    /// <summary>
    /// Maps the computed metric DTO to an object
    /// </summary>
    /// <param name="dto">The source DTO object</param>
    /// <returns>The created computed metric object</returns>
    public static CatalogItemComputedMetric MapComputedMetric( CatalogComputedMetricDto dto )
    {
        // Null maps to null. Errors is never left null, Thresholds is copied as-is, and an
        // unrecognised zone string becomes CatalogMetricZone.Unknown rather than throwing.
        if( dto is null )
        {
            return null;
        }

        var metric = new CatalogItemComputedMetric()
                     {
                         Thresholds = dto.Thresholds, MainValueText = dto.MainValueText, MainValue = dto.MainValue,
                         Zone = AsModelZone( dto.Zone ),
                         LastUpdated = dto.LastUpdatedUTC is null ? null : DtoMapperUtil.AsOptionalUtcToLocal( dto.LastUpdatedUTC ),
                         Errors = dto.Errors ?? Array.Empty<String>(), FailedValueText = dto.FailedValueText,
                     };
        return metric;
    }

    /// <summary>
    /// Maps the computed state DTO to an object
    /// </summary>
    /// <param name="dto">The source DTO object</param>
    /// <returns>The created computed state object</returns>
    public static CatalogItemComputedState MapComputedState( CatalogComputedStateDto dto )
    {
        // Null maps to null. As with the metric, a missing error list becomes an empty array and a
        // null timestamp skips conversion.
        if( dto is null )
        {
            return null;
        }

        var metric = new CatalogItemComputedState()
                     {
                         LastUpdated = dto.LastUpdatedUTC is null ? null : DtoMapperUtil.AsOptionalUtcToLocal( dto.LastUpdatedUTC ),
                         Errors = dto.Errors ?? Array.Empty<String>(),
                         FailedValueText = dto.FailedValueText, ValueText = dto.ValueText,
                         MeaningKey = dto.MeaningKey, MeaningDisplayName = dto.MeaningDisplayName,
                         MeaningColor = dto.MeaningColor,
                     };
        return metric;
    }

    /// <summary>
    /// Converts the DTO collection of state meanings to a list of meanings
    /// </summary>
    /// <param name="dto">The source DTO object, may be null</param>
    /// <returns>The list of meanings, may be empty, never null</returns>
    public static List<CatalogStateMeaning> MapStateMeanings( CatalogStateMeaningsListDto dto )
    {
        // One check covers both a null DTO and a null Meanings list.
        if( dto?.Meanings is null )
        {
            return new List<CatalogStateMeaning>();
        }

        return dto.Meanings.Select( x => new CatalogStateMeaning
                                  {
                                      Key = x.Key, DisplayName = x.DisplayName, Color = x.Color,
                                  } )
                  .ToList();
    }

    /// <summary>
    /// Same mapping as the CatalogMetricZoneDto overload of AsModel, but from a bare string; null
    /// or unlisted text gives Unknown.
    /// </summary>
    private static CatalogMetricZone AsModelZone( String dtoZone )
    {
        switch( dtoZone )
        {
            case "Good":
                return CatalogMetricZone.Good;
            case "Bad":
                return CatalogMetricZone.Bad;
            case "Neutral":
                return CatalogMetricZone.Neutral;
            default:
                return CatalogMetricZone.Unknown;
        }
    }

    /// <summary>
    /// A null rule maps to null. Enum.TryParse with ignoreCase accepts the predicate name in any
    /// casing and also accepts numeric text; a null predicate is replaced by the empty string,
    /// which fails to parse and yields Unknown.
    /// </summary>
    private static CatalogStateRule? AsModel( CatalogStateRuleDto rulesDto )
    {
        if( rulesDto is null )
        {
            return null;
        }

        var valid = Enum.TryParse<CatalogStatePredicateType>( rulesDto.Predicate ?? String.Empty, true, out var result );
        var predicate = valid ? result : CatalogStatePredicateType.Unknown;
        return new CatalogStateRule() { Predicate = predicate, Value = rulesDto.Value, MeaningKey = rulesDto.MeaningKey, };
    }

    /// <summary>
    /// A null DTO gives a format built from the class's default constants. Its separator and
    /// negative-number settings match the fallbacks used below when a string fails to parse, so an
    /// absent DTO and unparseable text behave alike.
    /// </summary>
    public static MetricFormatDefinition MapFormatToItem( CatalogMetricFormatDto dto )
    {
        if( dto is null )
        {
            return new MetricFormatDefinition()
                   {
                       NoFormatting = false,
                       DecimalSeparator = DecimalSeparator.Period,
                       DecimalPlaces = MetricFormatDefinition.AsDecimalPlaces(
                           MetricFormatDefinition.NumberOfDecimalPlacesDefaultValue ),
                       ThousandSeparator = ThousandSeparator.NoSeparator,
                       NegativeNumberFormat = NegativeNumberFormat.NegativeSymbol,
                       NoScaling = false,
                       ThousandsScalingPrefix = MetricFormatDefinition.ThousandsScalingPrefixDefaultValue,
                       MillionsScalingPrefix = MetricFormatDefinition.MillionsScalingPrefixDefaultValue,
                       BillionsScalingPrefix = MetricFormatDefinition.BillionsScalingPrefixDefaultValue,
                       NumberCustomPrefix = null,
                       NumberCustomPostfix = null,
                   };
        }

        // Enum strings are parsed by name case-sensitively, matching the ToString output of
        // MapMetricFormat. An unparseable or null string falls back to Period, NoSeparator or
        // NegativeSymbol respectively.
        return new MetricFormatDefinition()
               {
                   NoFormatting = dto.NoFormatting,
                   DecimalSeparator = Enum.TryParse( dto.DecimalSeparator, out DecimalSeparator decimalSep )
                       ? decimalSep
                       : DecimalSeparator.Period,
                   DecimalPlaces = MetricFormatDefinition.AsDecimalPlaces( dto.DecimalPlaces ),
                   ThousandSeparator = Enum.TryParse( dto.ThousandSeparator, out ThousandSeparator thousSep )
                       ? thousSep
                       : ThousandSeparator.NoSeparator,
                   NegativeNumberFormat = Enum.TryParse( dto.NegativeNumberFormat, out NegativeNumberFormat negFormat )
                       ? negFormat
                       : NegativeNumberFormat.NegativeSymbol,
                   NoScaling = dto.NoScaling,
                   ThousandsScalingPrefix = dto.ThousandsScalingPrefix,
                   MillionsScalingPrefix = dto.MillionsScalingPrefix,
                   BillionsScalingPrefix = dto.BillionsScalingPrefix,
                   NumberCustomPrefix = dto.NumberCustomPrefix,
                   NumberCustomPostfix = dto.NumberCustomPostfix,
               };
    }

    /// <summary>
    /// A non-blank ValuePath wins over Value, so a DTO carrying both becomes a shared-memory
    /// threshold. With neither, an Unknown threshold is built, which the threshold AsDto rejects
    /// when mapping back out.
    /// </summary>
    private static MetricThresholdDefinition AsModel( CatalogMetricThresholdDto dto )
    {
        if( dto is null )
        {
            return null;
        }

        if( !String.IsNullOrWhiteSpace( dto.ValuePath ) )
        {
            return MetricThresholdDefinition.NewSharedMemory( dto.ValuePath );
        }

        if( dto.Value.HasValue )
        {
            return MetricThresholdDefinition.NewFixed( dto.Value.Value );
        }

        return MetricThresholdDefinition.Unknown();
    }

    /// <summary>
    /// The DTO must not be null. Its Type string is matched exactly, and anything else, including
    /// null, gives Unknown.
    /// </summary>
    private static CatalogMetricZone AsModel( CatalogMetricZoneDto dto )
    {
        var zone = dto.Type;
        switch( zone )
        {
            case "Good":
                return CatalogMetricZone.Good;
            case "Bad":
                return CatalogMetricZone.Bad;
            case "Neutral":
                return CatalogMetricZone.Neutral;
            default:
                return CatalogMetricZone.Unknown;
        }
    }

    /// <summary>
    /// Maps list of module infos
    /// </summary>
    /// <param name="dto">The source DTO object, may be null</param>
    /// <returns>The list of module infos objects</returns>
    private static List<CatalogItemModuleInfo> AsModel( CatalogModuleInfoDto[] dto )
    {
        // A null array gives an empty list. Each module's parameters go through MapParameters,
        // which needs a non-null Parameters DTO on every module.
        var infos = new List<CatalogItemModuleInfo>();
        if( dto is null )
        {
            return infos;
        }

        infos.AddRange( dto.Select( d => new CatalogItemModuleInfo()
                                         {
                                             ModuleName = d.ModuleName, IsDefault = d.IsDefault,
                                             Parameters = MapParameters( d.Parameters ).ToList(),
                                         } ) );

        return infos;
    }
    
    /// <summary>
    /// Blank text gives CatalogItemConfiguration.None. Invalid XML throws from XElement.Parse
    /// unwrapped, unlike AsModelAnalysisView, which converts its failures.
    /// </summary>
    private static CatalogItemConfiguration AsModelConfiguration( String config )
    {
        if( String.IsNullOrWhiteSpace( config ) )
        {
            return CatalogItemConfiguration.None;
        }

        return CatalogItemConfiguration.Read( XElement.Parse( config ) );
    }

    /// <summary>
    /// Blank text means no view. Any failure while parsing or reading is rethrown as
    /// DtoMappingException, the exception type MapEntityDtoToItem catches, keeping only the first
    /// exception's message.
    /// </summary>
    private static AnalysisView AsModelAnalysisView( String config )
    {
        if( String.IsNullOrWhiteSpace( config ) )
        {
            return null;
        }

        try
        {
            var xml = XElement.Parse( config );
            var model = new AnalysisView();
            model.Read( xml, false );
            return model;
        }
        catch( Exception exc )
        {
            throw new DtoMappingException( $"Failed to parse 'AnalysisViewXML' error: {exc.Message}" );
        }
    }

    /// <summary>
    /// Null and empty collections both map to null, not to an empty array.
    /// </summary>
    private static CatalogMetadataEntityDto[] AsDto( FieldCollection fields )
    {
        var result = new List<CatalogMetadataEntityDto>();
        if( fields is null
            || fields.Count == 0 )
        {
            return null;
        }

        // Each field goes through the Field overload, which throws on a null entry.
        foreach( var field in fields )
        {
            result.Add( AsDto( field ) );
        }

        return result.ToArray();
    }


    /// <summary>
    /// dtos must not be null. An unrecognised data role or type name throws DtoMappingException
    /// from inside Select while AddRange enumerates, so no partial collection is returned.
    /// </summary>
    private static FieldCollection AsModel( IEnumerable<CatalogMetadataEntityDto> dtos )
    {
        var result = new FieldCollection();
        result.AddRange(
            dtos.Select(
                f => new Field()
                     {
                         Description = f.Description, FieldName = f.Name, DataRole = AsModelFieldDataRole( f.DataRole ),
                         DataType = AsModelFieldDataType( f.DataType ), IsOptional = f.IsOptional,
                     }
            )
        );
        return result;
    }

    /// <summary>
    /// Parses the stored XML, checks it against the current query version, then reads it into a new
    /// Query. Every failure inside the try, including the DtoMappingException thrown there, is
    /// rewrapped with the "Failed to parse" prefix.
    /// </summary>
    private static Query AsModel( CatalogDatabaseQueryDto dto )
    {
        if( dto is null )
        {
            throw new ArgumentNullException( nameof(dto) );
        }

        if( String.IsNullOrEmpty( dto.Body ) )
        {
            throw new DtoMappingException( "Cannot read DatabaseQuery because body is null or empty" );
        }

        try
        {
            var query = new Query();
            var qXml = XElement.Parse( dto.Body );
            // The current version arrives as text and must parse as an Int32 before QueryConverter
            // can compare it.
            var versStr = ContractsUtil.GetQueryVersion();
            if( !Int32.TryParse( versStr, out var qVersion ) )
            {
                throw new DtoMappingException(
                    "FATAL: Implementation error! QueryVersion constant can't be parsed!"
                );
            }

            // The two out results are discarded; query.Read then receives the same XElement
            // instance.
            QueryConverter.ParseEnsureQueryVersion( qXml, qVersion, out var _, out var _ );
            query.Read( qXml );
            return query;
        }
        catch( Exception exc )
        {
            throw new DtoMappingException( $"Failed to parse 'Query' error: {exc.Message}" );
        }
    }

    /// <summary>
    /// Converts DTO of a collection of all project parameters to a list of parameters.
    /// </summary>
    /// <param name="dto">The source DTO, cannot be null</param>
    /// <returns>The parameters, if any are found, first in the returned list</returns>
    public static ParameterBase[] MapParameters( CatalogItemParametersInfoDto dto )
    {
        // dto itself must not be null. A null Parameters list gives an empty array, and each entry
        // goes through the MorphProjectParameterItemDto overload, which throws on a null entry.
        var parameters = dto.Parameters?.Select( AsModel )?.ToArray();
        return parameters ?? Array.Empty<ParameterBase>();
    }

    /// <summary>
    /// Converts the individual DTO of a project parameter to a
    /// </summary>
    /// <param name="source">The source DTO object</param>
    /// <returns>The parameter object</returns>
    private static ParameterBase AsModel( MorphProjectParameterItemDto source )
    {
        if( source is null )
        {
            throw new ArgumentNullException( nameof(source) );
        }

        // The type code, matched case-sensitively, picks the concrete class. Name, label, note and
        // value are copied after the switch onto whichever class was built, so each branch only
        // sets its own type-specific settings.
        ParameterBase paramX = null;
        // Read before the switch because the MultipleChoice branch may replace it with a value
        // rebuilt from selected values.
        var defaultVal = source.DefaultValue;
        var paramType = source.ParameterType;
        switch( paramType )
        {
            case "Text":
                paramX = new TextParameter()
                         {
                             MultiLine = source.Details?.MultiLine == true,
                         };
                break;
            case "FilePath":
                paramX = new FilePathParameter();
                break;
            case "Date":
                paramX = new DateParameter();
                break;
            case "Calculated":
                paramX = new CalculatedParameter();
                break;
            case "FolderPath":
                paramX = new FolderPathParameter();
                break;
            case "Boolean":
                paramX = new CheckBoxParameter();
                break;
            case "FileUploads":
                // Missing details or settings fall back to at most 10 files, at least 0, 100 KB
                // per file, no type restriction and no allowed extensions.
                paramX = new FileUploadsParameter
                         {
                             MaxFileCount = source.Details?.MaxFileCount ?? 10,
                             MinFileCount = source.Details?.MinFileCount ?? 0,
                             MaxFileSizeKB = source.Details?.MaxFileSizeKB ?? 100,
                             RestrictFileTypes = source.Details?.RestrictFileTypes == true,
                             AllowedExtensions = source.Details?.AllowedExtensions ?? Array.Empty<String>(),
                         };
                break;
            case "FixedList":
                // Missing details or values give an empty value list rather than null.
                paramX = new FixedListParameter()
                         {
                             Values = new ParameterValueList(
                                 source.Details?.AvailableValues?.Select(
                                           v => new ParameterValueListItem
                                                {
                                                    Value = v.Value, Label = v.Label,
                                                }
                                       )
                                       ?.ToList()
                                 ?? new List<ParameterValueListItem>() ),
                         };
                break;
            case "MultipleChoice":
            {
                // A null or empty SepatatorString gives a default TextSeparator.
                var separator = !String.IsNullOrEmpty( source.Details?.SepatatorString )
                    ? TextSeparator.TextSeparatorFromString( source.Details?.SepatatorString )
                    : new TextSeparator();
                var availableValues =
                    new ParameterValueList(
                        source.Details?.AvailableValues?.Select(
                                  v => new ParameterValueListItem
                                       {
                                           Value = v.Value, Label = v.Label,
                                       }
                              )
                              ?.ToList()
                        ?? new List<ParameterValueListItem>() );
                paramX = new MultipleChoiceParameter() { Values = availableValues, Separator = separator, };
                // Selected values replace DefaultValue only when SelectedValues is non-null,
                // ArrayHelpers.HasItems accepts it and a separator string was given; otherwise the
                // DTO's DefaultValue stays.
                var hasSelectedValues = source.Details?.SelectedValues != null
                                        && ArrayHelpers.HasItems( source.Details.SelectedValues );
                if( hasSelectedValues && !String.IsNullOrEmpty( source.Details?.SepatatorString ) )
                {
                    defaultVal = MultipleChoiceParameter.GetValueFromSelectedValuesOrLabels(
                        source.Details.SelectedValues.ToList(), separator, availableValues
                    );
                }

                break;
            }
            case "ColumnSelector":
            {
                // Column selectors read SeparatorString, not the SepatatorString used by multiple
                // choice, and an empty one gives a default TextSeparator.
                var separator = !String.IsNullOrEmpty( source.Details?.SeparatorString )
                    ? TextSeparator.TextSeparatorFromString( source.Details?.SeparatorString )
                    : new TextSeparator();
                paramX = new ColumnSelectorParameter()
                         {
                             Mode = AsModelColumnSelectorParameterMode( source.Details?.Mode ),
                             Separator = separator,
                         };
                break;
            }
            
            // Default to text parameters if a type code is not found.
            default:
                paramX = new TextParameter();
                break;
        }

        paramX.Name = source.Name;
        paramX.Label = source.DisplayName;
        paramX.Note = source.Note;
        paramX.Value = defaultVal;

        return paramX;
    }

    /// <summary>
    /// Only the exact text "Multiple" gives Multiple mode; null, empty, "Single" and any other text
    /// give Single.
    /// </summary>
    private static ColumnSelectorParameterMode AsModelColumnSelectorParameterMode( String? dtoMode )
    {
        switch( dtoMode )
        {
            case "Multiple":
                return ColumnSelectorParameterMode.Multiple;
            case "Single":
            case null:
            case "":
            default:
                return ColumnSelectorParameterMode.Single;
        }
    }

    /// <summary>
    /// Blank text defaults to Metadata. Non-blank text is parsed ignoring case, so "metadata"
    /// works, while a name matching no member throws DtoMappingException.
    /// </summary>
    private static FieldDataRole AsModelFieldDataRole( String text )
    {
        if( String.IsNullOrWhiteSpace( text ) )
        {
            return FieldDataRole.Metadata;
        }

        if( !Enum.TryParse( text, true, out FieldDataRole result ) )
        {
            const String message = "Unknown field data role: ";
            throw new DtoMappingException( message + text + "" );
        }

        return result;
    }

    /// <summary>
    /// Same rule as the data role, except that blank text gives FieldDataType.Unknown.
    /// </summary>
    private static FieldDataType AsModelFieldDataType( String text )
    {
        if( String.IsNullOrWhiteSpace( text ) )
        {
            return FieldDataType.Unknown;
        }

        if( !Enum.TryParse( text, true, result: out FieldDataType result ) )
        {
            const String message = "Unknown field data type: ";
            throw new DtoMappingException( message + text + "" );
        }

        return result;
    }
    
    /// <summary>
    /// Creates a DTO from the data that is necessary to evaluate an
    /// evaluable catalog item
    /// </summary>
    public static CatalogEvaluateItemRequestDto MapEvaluateRequest(
        CatalogEvaluateAssetRequest request )
    {
        // Each key-value pair becomes one parameter entry, the key as Name and the value as
        // Values. A null ParameterValues gives an empty array.
        return new CatalogEvaluateItemRequestDto()
               {
                   Parameters =
                       request.ParameterValues?.Select(
                                  kvp => new CatalogEvaluateItemParameterDto() { Name = kvp.Key, Values = kvp.Value, }
                              )
                              .ToArray()
                       ?? Array.Empty<CatalogEvaluateItemParameterDto>(),
               };
    }

    /// <summary>
    /// Creates an object from the DTO received when evaluating a catalog entity
    /// </summary>
    public static CatalogEvaluateAssetResponse MapEvaluateResponse( CatalogEvaluatedItemDto dto )
    {
        if( dto is null )
        {
            throw new ArgumentNullException( nameof(dto) );
        }

        // Only the exact action code "OpenUrl" yields a GoToUrl response. Any other code,
        // including null, becomes Unknown with that code as its Reason.
        if( dto.Action == "OpenUrl" )
        {
            return new CatalogEvaluateAssetResponse.GoToUrl() { Url = dto.EvaluatedUrl, };
        }

        return new CatalogEvaluateAssetResponse.Unknown() { Reason = dto.Action, };
    }
    
    /// <summary>
    /// Produces the codes ParseTableauHint accepts; any other hint value throws.
    /// </summary>
    internal static String GetTableauHintName( TableauFilterTypeHint input )
    {
        return input switch
            {
                TableauFilterTypeHint.Any        => "Any",
                TableauFilterTypeHint.DateOrTime => "DateOrTime",
                TableauFilterTypeHint.List       => "List",
                _                                => throw new ArgumentOutOfRangeException( nameof( input ), input, null ),
            };
    }

    /// <summary>
    /// Produces the codes ParsePowerBiTarget accepts; any value other than the two targets throws.
    /// </summary>
    internal static String GetPowerBiTargetName( PowerBiAssetTargetType input )
    {
        return input switch
            {
                PowerBiAssetTargetType.Report    => "Report",
                PowerBiAssetTargetType.Dashboard => "Dashboard",
                _                                => throw new ArgumentOutOfRangeException( nameof( input ), input, null ),
            };
    }
    
    /// <summary>
    /// A null hint is read as Any, so filters without a hint still parse; other unknown text throws
    /// DtoMappingException.
    /// </summary>
    internal static TableauFilterTypeHint ParseTableauHint( String? input )
    {
        return input switch
            {
                "Any" or null => TableauFilterTypeHint.Any,
                "DateOrTime"  => TableauFilterTypeHint.DateOrTime,
                "List"        => TableauFilterTypeHint.List,
                _             => throw new DtoMappingException( $"Unexpected TypeHint: {input}" ),
            };
    }
    
    /// <summary>
    /// Unlike the Tableau hint, a null target is not defaulted and throws DtoMappingException.
    /// </summary>
    internal static PowerBiAssetTargetType ParsePowerBiTarget( String? input )
    {
        return input switch
            {
                "Report"    => PowerBiAssetTargetType.Report,
                "Dashboard" => PowerBiAssetTargetType.Dashboard,
                _             => throw new DtoMappingException( $"Unexpected PowerBiAssetTargetType: {input}" ),
            };
    }
}
