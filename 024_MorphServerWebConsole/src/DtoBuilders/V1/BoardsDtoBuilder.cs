/*
 * Translates between the board business model and its web API DTOs, in both directions. Outgoing,
 * ToDto walks a board, then each section and then each section item, choosing the DTO fields by
 * the runtime type of every object and writing string type codes. Incoming, the request builders
 * pass each section DTO to FromSectionDto, which picks a section class from TypeCode and then
 * converts that section's items with FromSectionItemDto, passing the new section in as the
 * container so each item kind can be checked against it. Unknown type codes, sources, formats or
 * toolbar values, and items placed in the wrong section, raise DataValidationError; the class
 * keeps no state.
 */
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.Dto.Boards;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.FileManager;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Boards.Tasks;
using Morph.Server.BusinessLogic.Boards.Tableau;
using Morph.Server.BusinessLogic.Boards.Text;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using BoardShortcutParameterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.BoardShortcutParameterDto;
using CatalogTableauRenderedFilterDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogTableauRenderedFilterDto;
using FreeBoardCodeDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.FreeBoardCodeDto;


namespace Morph.Server.WebConsole.DtoBuilders.V1;



/// <summary>
/// Stateless converters. Each public method builds a fresh object from its argument. A
/// DataValidationError thrown anywhere in the nested conversion aborts the whole call, so no partly
/// built result is returned.
/// </summary>
public static class BoardsDtoBuilder
{
    /// <summary>
    /// Older list shape: items go into Values as an array and no total count is reported. ToListDto
    /// below uses the same per-board mapping and adds TotalItemsCount.
    /// </summary>
    [Obsolete("Obsolete, for 596 and earlier versions of the API, use ToListDto instead")]
    public static BoardListDtoV1 ToListDtoV1(ListBoardResult result)
    {
        return new BoardListDtoV1()
        {
            Values = result.Boards.Select(board => new BoardListItemDto()
            {
                DisplayName = board.DisplayName,
                Id = board.Id,
                Code = board.Code,
                OpenIssueCount = board.OpenIssueCount
            }).ToArray(),
            HasMore = result.HasMore
        };
    }
    
    /// <summary>
    /// Copies each board summary into a list item and passes TotalCount and HasMore through
    /// unchanged from the business result.
    /// </summary>
    public static BoardListDto ToListDto(ListBoardResult result)
    {
        return new BoardListDto()
        {
            Items = result.Boards.Select(board => new BoardListItemDto()
            {
                DisplayName = board.DisplayName,
                Id = board.Id,
                Code = board.Code,
                OpenIssueCount = board.OpenIssueCount
            }).ToList(),
            TotalItemsCount = result.TotalCount,
            HasMore = result.HasMore
        };
    }
    
    /// <summary>
    /// A board with null Sections yields an empty Sections list rather than null. Each section goes
    /// through the private section overload below, which in turn converts its items.
    /// </summary>
    public static BoardDto ToDto(BoardEntity item)
    {
        return new BoardDto()
        {
            Id = item.Id,
            DisplayName = item.DisplayName,
            Code = item.Code,
            Sections = item.Sections == null ? new List<BoardSectionDto>() : (from section in item.Sections select ToDto(section)).ToList()
        };
    }
    
    /// <summary>
    /// Fills the fields shared by all sections first, then adds the fields of the concrete section
    /// type, and converts the items last. The string type codes written here are the ones
    /// FromSectionDto reads back.
    /// </summary>
    private static BoardSectionDto ToDto(BoardSection section)
    {
        var result = new BoardSectionDto()
        {
            DisplayName = section.DisplayName,
            Id = section.Id,
            Incomplete = (section as ICanBeIncomplete is { IsIncomplete: true}) ? true : null,
            ConfigurationError = (section as ICanBeIncomplete is { IsIncomplete: true }) ? "Section configuration is not complete" : null,
            HideTitle = section.HideTitle
        };
        // Type patterns are tried top to bottom and the first match wins. A section type with no
        // case here fails the whole board conversion.
        switch (section)
        {
            case IssuesSection issueSection:
                result.TypeCode = "Issues";
                // A null issue list leaves result.Issues unset instead of producing an empty list.
                if (issueSection.Issues != null)
                {
                    result.Issues = issueSection.Issues.ToCursorListDto();
                }

                // SnoozedCount is copied whether or not Issues is null.
                result.SnoozedCount = issueSection.SnoozedCount;
                break;
            case MetricSection metricSection:
                result.TypeCode = "Metric";
                result.RowCount = metricSection.RowCount;
                break;
            case SpeedDialSection speedDialSection:
                result.TypeCode = "SpeedDial";
                result.RowCount = speedDialSection.RowCount;
                break;
            case ChartsSection chartsSection:
                result.TypeCode = "Charts";
                // Only the field that belongs to the chosen source is copied: DsetFilePath for a
                // server file, CatalogItemId for a catalog item. Any other enum value is reported
                // as "serverFile" and copies neither field.
                switch (chartsSection.Source)
                {
                    case ChartsSectionSource.ServerFile:
                        result.Source = "serverFile";
                        result.DsetFilePath = chartsSection.DsetFilePath;
                        break;
                    case ChartsSectionSource.CatalogItem:
                        result.Source = "catalogItem";
                        result.CatalogItemId = chartsSection.CatalogItemId;
                        break;
                    default:
                        result.Source = "serverFile";
                        break;
                }
                // A null ChartNames set stays null in the DTO.
                result.ChartNames = chartsSection.ChartNames?.ToArray();
                break;
            case TableSection tableSection:
                result.TypeCode = "Table";
                // Mirrors the charts mapping. Only the catalog-item source also carries the
                // catalog commands, each converted by CatalogDtoBuilder.ToCommandItemDto.
                switch (tableSection.Source)
                {
                    case TableSectionSource.ServerFile:
                        result.Source = "serverFile";
                        result.DsetFilePath = tableSection.DsetFilePath;
                        break;
                    case TableSectionSource.CatalogItem:
                        result.Source = "catalogItem";
                        result.CatalogItemId = tableSection.CatalogItemId;
                        result.CatalogItemCommands = tableSection.CatalogItemCommands?.Select(CatalogDtoBuilder.ToCommandItemDto).ToList();
                        break;
                    default:
                        result.Source = "serverFile";
                        break;
                }
                break;
            case TextSection textSection:
                result.TypeCode = "Text";
                // Unrecognised enum values are reported as "plainText". FromSectionDto instead
                // rejects unknown format strings on the way in.
                switch (textSection.ContentFormat)
                {
                    case TextSectionContentFormat.PlainText:
                        result.ContentFormat = "plainText";
                        break;
                    case TextSectionContentFormat.Markdown:
                        result.ContentFormat = "markdown";
                        break;
                    case TextSectionContentFormat.Html:
                        result.ContentFormat = "html";
                        break;
                    default:
                        result.ContentFormat = "plainText";
                        break;
                }
                result.Content = textSection.Content;
                result.Height = textSection.Height;
                // HeightUnit is always written as "lines". The check below runs after the other
                // fields are filled, but a non-Lines unit throws, so that partly filled DTO is
                // discarded.
                result.HeightUnit = "lines";
                if (textSection.HeightUnit != TextSectionHeightUnit.Lines)
                {
                    throw new DataValidationError("HeightUnit", "Only lines supported");
                }
                break;
            case TasksSection tasksSection:
                result.TypeCode = "Tasks";
                // Any source other than GroupTasks is reported as "noGroupTasks".
                result.Source = tasksSection.Source == TasksSectionSource.GroupTasks ? "groupTasks" : "noGroupTasks";
                result.GroupName = tasksSection.GroupName;
                result.HideOthersWorkflows = tasksSection.HideOthersWorkflows;
                break;
            case TableauSection tableauSection:
                result.TypeCode = "Tableau";
                result.CatalogItemId = tableauSection.CatalogItemId;
                result.AssetPath = tableauSection.AssetPath;
                result.EvaluatedUrl = tableauSection.EvaluatedUrl;
                // ToToolbarCode throws for a toolbar value it does not know, which aborts the
                // conversion of the whole board.
                result.Toolbar = ToToolbarCode(tableauSection.Toolbar);
                // Each filter tuple becomes a DTO with Item1 as Name and Item2 as Value. A null
                // filter list stays null.
                result.Filters = tableauSection.Filters?.Select(f => new CatalogTableauRenderedFilterDto()
                    {
                        Name = f.Item1,
                        Value = f.Item2
                    }).ToArray();
                // Keeps the generic incomplete message from the initializer, or null, unless the
                // Tableau section reports its own error text.
                if (!string.IsNullOrEmpty(tableauSection.ConfigurationError))
                {
                    result.ConfigurationError = tableauSection.ConfigurationError;
                }
                break;
            case FileManagerSection fileManagerSection:
                result.TypeCode = "FileManager";
                // Any source other than RemoteLocation is reported as "publicFolder".
                result.FileManagerSource = fileManagerSection.Source == FileManagerSectionSource.RemoteLocation ? "remoteLocation" : "publicFolder";
                result.FileManagerFolderPath = fileManagerSection.FolderPath;
                result.FileManagerConnectorName = fileManagerSection.ConnectorName;
                result.FileManagerPartitionName = fileManagerSection.PartitionName;
                // Same override rule as for Tableau: only non-empty section error text replaces
                // the current value.
                if (!string.IsNullOrEmpty(fileManagerSection.ConfigurationError))
                {
                    result.ConfigurationError = fileManagerSection.ConfigurationError;
                }
                break;
            default:
                // Raised before the items are read, so items of an unknown section type are never
                // converted.
                throw new DataValidationError("section", $"Unknown section type");
        }
        // Runs only after the type switch succeeds. Null Items becomes an empty list, and each
        // item goes through the public item overload, in order.
        result.Items = section.Items == null ? new List<BoardSectionItemDto>() : (from item in section.Items select ToDto(item)).ToList();
        
        return result;
    }

    /// <summary>
    /// Inverse of FromToolbarCode, except that there is no null case: an enum value outside the
    /// three known members throws.
    /// </summary>
    private static string ToToolbarCode(TableauSectionToolbar tableauSectionToolbar)
    {
        switch (tableauSectionToolbar)
        {
            case TableauSectionToolbar.Hidden:
                return "hidden";
            case TableauSectionToolbar.Top:
                return "top";
            case TableauSectionToolbar.Bottom:
                return "bottom";
            default:
                throw new DataValidationError(nameof(tableauSectionToolbar), "Unknown toolbar type");
        }
    }

    /// <summary>
    /// Public so a single item can also be converted on its own. Like sections, Incomplete is true
    /// or null, and each incomplete item kind gets its own ConfigurationError message inside its
    /// case.
    /// </summary>
    public static BoardSectionItemDto ToDto(BoardSectionItem item)
    {
        var result = new BoardSectionItemDto()
        {
            Incomplete = item as ICanBeIncomplete is { IsIncomplete: true } ? true : null
        };
       
        switch (item)
        {
            // Placeholders carry only the type code and the Incomplete flag.
            case BoardSectionPlaceholderItem placeholder:
                result.TypeCode = "placeholder";
                break;
            case MetricSectionItem metric:
                result.TypeCode = "metric";
                result.CatalogItemId = metric.CatalogItemId;
                result.DisplayName = metric.DisplayName;
                result.Icon = metric.Icon;
                result.FormatDefinition = metric.FormatDefinition.ToFormattingDto();
                // Metric items send the computed value together with IsMissing, so the DTO can
                // mark a metric whose catalog item is missing.
                result.MetricValue = metric.Result.ToComputedMetricDto();
                result.IsMissing = metric.IsMissing;
                if (metric.IsIncomplete)
                {
                    result.ConfigurationError = "Metric configuration is not complete";
                }
                break;
            case SharedMemorySectionItem sharedMemoryItem:
                result.TypeCode = "sharedMemoryMetric";
                result.DisplayName = sharedMemoryItem.DisplayName;
                result.SharedMemoryKey = sharedMemoryItem.SharedMemoryKey;
                result.FormatDefinition = sharedMemoryItem.FormatDefinition.ToFormattingDto();
                // Shared-memory metrics always send a null Icon and never set CatalogItemId or
                // IsMissing. They are addressed by SharedMemoryKey instead.
                result.Icon = null;
                result.MetricValue = sharedMemoryItem.Result.ToComputedMetricDto();
                if (sharedMemoryItem.IsIncomplete)
                {
                    result.ConfigurationError = "Shared memory configuration is not complete";
                }
                break;
            case StateSectionItem state:
                result.TypeCode = "state";
                result.CatalogItemId = state.CatalogItemId;
                result.DisplayName = state.DisplayName;
                result.Icon = state.Icon;
                result.StateValue = state.Result.ToComputedStateDto();
                result.IsMissing = state.IsMissing;
                if (state.IsIncomplete)
                {
                    result.ConfigurationError = "State configuration is not complete";
                }
                break;
            case SharedMemoryStateSectionItem state:
                result.TypeCode = "sharedMemoryState";
                result.DisplayName = state.DisplayName;
                result.SharedMemoryKey = state.SharedMemoryKey;
                // Unlike the catalog-backed state item, the shared-memory variant also carries its
                // rule list.
                result.Rules = state.Rules.ToRuleDtos();
                result.StateValue = state.Result.ToComputedStateDto();
                if (state.IsIncomplete)
                {
                    result.ConfigurationError = "Shared memory configuration is not complete";
                }
                break;
            case SpeedDialCatalogItem catalogItem:
                result.TypeCode = "speedDialCatalog";
                result.DisplayName = catalogItem.DisplayName;
                result.Label = catalogItem.Label;
                result.Icon = catalogItem.Icon;
                result.CatalogItemId = catalogItem.CatalogItemId;
                // ToString on the result type yields the enum member name, so renaming a member
                // changes this API value.
                result.CatalogItemResultTypeCode = catalogItem.CatalogItemResultTypeCode.ToString();
                result.IsMissing = catalogItem.IsMissing;
                result.UseNonDefaultParameters = catalogItem.UseNonDefaultParameters;
                result.PromptForParameters = catalogItem.PromptForParameters;
                // Each parameter keeps its name and value list. A null parameter list stays null
                // here, whereas FromSectionItemDto turns a null list into an empty one on input.
                result.Parameters = catalogItem.Parameters?.Select(parameter => new BoardShortcutParameterDto()
                    {
                        Name = parameter.Name,
                        Values = parameter.Values
                    }).ToArray();
                if (catalogItem.IsIncomplete)
                {
                    result.ConfigurationError = "Item configuration is not complete";
                }
                break;
            case SpeedDialServerPathItem serverPath:
                result.TypeCode = "speedDialServerPath";
                result.ServerPath = serverPath.ServerPath;
                // Folder maps to "folder" and file to "file". Any other path type throws rather
                // than falling back to a default.
                switch (serverPath.PathType)
                {
                    case SpeedDialServerPathType.ServerFolder:
                        result.ServerPathType = "folder";
                        break;
                    case SpeedDialServerPathType.ServerFile:
                        result.ServerPathType = "file";
                        break;
                    default:
                        throw new DataValidationError(nameof(serverPath.PathType), "Unknown path type");
                }

                if (serverPath.IsIncomplete)
                {
                    result.ConfigurationError = "Item configuration is not complete";
                }
                break;
            // URL items send only Url, Label and an error message; they have no DisplayName or
            // Icon.
            case SpeedDialUrlItem url:
                result.TypeCode = "speedDialUrl";
                result.Url = url.Url;
                result.Label = url.Label;
                if (url.IsIncomplete)
                {
                    result.ConfigurationError = "Item configuration is not complete";
                }
                break;
            default:
                // One unknown item type fails the whole section, and so the whole board.
                throw new DataValidationError("item", $"Unknown section item type");
        }
        return result;
    }

    /// <summary>
    /// Null Sections in the request becomes an empty list. Sections are converted in request order,
    /// and the first invalid section or item throws before the request is built.
    /// </summary>
    public static CreateBoardRequest ToCreateBoardRequest(CreateBoardRequestDto dto, string userName, InitiatorContext initiator)
    {
        var result = new CreateBoardRequest()
        {
            DisplayName = dto.DisplayName,
            BoardCode = dto.BoardCode,
            InitiatorContext = initiator,
            UserName = userName,

            Sections = dto.Sections?.Select(FromSectionDto).ToList() ?? new List<BoardSection>()
        };

        return result;
    }

    /// <summary>
    /// Same section handling as the create request, but the board is identified by Id and the code
    /// field is named Code rather than BoardCode.
    /// </summary>
    public static UpdateBoardRequest ToUpdateBoardRequest
        (UpdateBoardRequestDto dto, string userName, InitiatorContext initiator)
    {
        
        return new UpdateBoardRequest()
        {
            Id = dto.Id,
            DisplayName = dto.DisplayName,
            InitiatorContext = initiator,
            Code = dto.Code,
            UserName = userName,

            Sections = dto.Sections?.Select(FromSectionDto).ToList() ?? new List<BoardSection>()
        };
    }

    /// <summary>
    /// Object initializers run in source order, so a missing Id throws before FromSectionDto runs,
    /// and that section's contents are not validated. boardId comes from the caller, not from the
    /// DTO.
    /// </summary>
    public static UpdateBoardSectionRequest ToUpdateBoardSectionRequest(BoardSectionDto dto, Guid boardId, string userName, InitiatorContext currentContextInitiatorContext)
    {
        return new UpdateBoardSectionRequest()
        {
            SectionId = dto.Id ?? throw new DataValidationError(nameof(dto.Id), "Id is required"),
            BoardId = boardId,
            InitiatorContext = currentContextInitiatorContext,
            UserName = userName,

            Section = FromSectionDto(dto)
        };
    }

    /// <summary>
    /// Matches TypeCode case-sensitively against the codes written by the section ToDto.
    /// Type-specific fields are set inside each case, and the shared fields and items are filled
    /// after the switch.
    /// </summary>
    private static BoardSection FromSectionDto(BoardSectionDto dto)
    {
        BoardSection result;
        switch (dto.TypeCode)
        {
            case "Issues":
            {
                result = new IssuesSection();
                break;
            }
            case "Metric":
            {
                // A null RowCount matches neither relational pattern, so it passes and then
                // defaults to 1. For example, 0 and 3 throw, null becomes 1, and 2 stays 2.
                if (dto.RowCount is < 1 or > 2)
                {
                    throw new DataValidationError(nameof(dto.RowCount), "Row count must be 1 or 2");
                }
                result = new MetricSection()
                {
                    DisplayName = dto.DisplayName,
                    RowCount = dto.RowCount ?? 1
                };
                break;
            }
            case "SpeedDial":
            {
                if (dto.RowCount is < 1 or > 2)
                {
                    throw new DataValidationError(nameof(dto.RowCount), "Row count must be 1 or 2");
                }
                result = new SpeedDialSection()
                {
                    DisplayName = dto.DisplayName,
                    RowCount = dto.RowCount ?? 1
                };
                break;
            }
            case "Charts":
            {
                // Unlike Table, any unrecognised Source (null or not) falls back to a server file
                // with an empty path instead of throwing. ToHashSet drops duplicate chart names,
                // so ["a","a","b"] is stored as {"a","b"}.
                switch (dto.Source)
                {
                    case "serverFile":
                        result = new ChartsSection()
                        {
                            DisplayName = dto.DisplayName,
                            Source = ChartsSectionSource.ServerFile,
                            DsetFilePath = dto.DsetFilePath,
                            ChartNames = dto.ChartNames?.ToHashSet()
                        };
                        break;
                    case "catalogItem":
                        result = new ChartsSection()
                        {
                            DisplayName = dto.DisplayName,
                            Source = ChartsSectionSource.CatalogItem,
                            CatalogItemId = dto.CatalogItemId,
                            ChartNames = dto.ChartNames?.ToHashSet()
                        };
                        break;
                    default:
                        result = new ChartsSection()
                        {
                            DisplayName = dto.DisplayName,
                            Source = ChartsSectionSource.ServerFile,
                            DsetFilePath = "",
                            ChartNames = dto.ChartNames?.ToHashSet()
                        };
                        break;
                }
                
                break;
            }
            case "Table":
            {
                // Only a null Source falls back to a server file with an empty path. Any other
                // unknown string throws.
                switch (dto.Source)
                {
                    case "serverFile":
                        result = new TableSection()
                        {
                            DisplayName = dto.DisplayName,
                            Source = TableSectionSource.ServerFile,
                            DsetFilePath = dto.DsetFilePath
                        };
                        break;
                    case "catalogItem":
                        result = new TableSection()
                        {
                            DisplayName = dto.DisplayName,
                            Source = TableSectionSource.CatalogItem,
                            CatalogItemId = dto.CatalogItemId
                        };
                        break;
                    case null:
                        result = new TableSection()
                        {
                            DisplayName = dto.DisplayName,
                            Source = TableSectionSource.ServerFile,
                            DsetFilePath = ""
                        };
                        break;
                    default:
                        throw new DataValidationError(nameof(dto.Source), "Unknown Table section source type");
                }
                break;
            }
            case "Text":
            {
                // HeightUnit is always set to Lines, which is the only unit the outgoing ToDto
                // accepts without throwing.
                var textSection = new TextSection()
                {
                    DisplayName = dto.DisplayName,
                    Height = dto.Height,
                    Content = dto.Content,
                    HeightUnit = TextSectionHeightUnit.Lines,
                };
                // A null format defaults to plain text. An unknown non-null string throws.
                switch (dto.ContentFormat)
                {
                    case "plainText":
                        textSection.ContentFormat = TextSectionContentFormat.PlainText;
                        break;
                    case "markdown":
                        textSection.ContentFormat = TextSectionContentFormat.Markdown;
                        break;
                    case "html":
                        textSection.ContentFormat = TextSectionContentFormat.Html;
                        break;
                    case null:
                        textSection.ContentFormat = TextSectionContentFormat.PlainText;
                        break;
                    default:
                        throw new DataValidationError(nameof(dto.ContentFormat), "Unknown content format");
                }
                
                result = textSection;
                break;
            }
            case "Tableau":
            {
                // DisplayName is not set here; the shared assignment after the switch supplies it.
                // Only the catalog item id and toolbar come from the DTO, and AssetPath,
                // EvaluatedUrl and Filters are not read back.
                result = new TableauSection()
                {
                    CatalogItemId = dto.CatalogItemId,
                    Toolbar = FromToolbarCode
                    (dto.Toolbar),
                };
                break;
            }
            case "Tasks":
            {
                result = new TasksSection()
                {
                    Source = dto.Source == "groupTasks" ? TasksSectionSource.GroupTasks : TasksSectionSource.NoGroupTasks,
                    GroupName = dto.GroupName,
                    HideOthersWorkflows = dto.HideOthersWorkflows ?? false
                };
                break;
            }
            // An "Unknown" type code maps to a stub section instead of being rejected.
            case "Unknown":
            {
                result = new UnknownBoardSectionStub();
                break;
            }
            case "FileManager":
            {
                result = new FileManagerSection()
                {
                    Source = dto.FileManagerSource == "remoteLocation" ? FileManagerSectionSource.RemoteLocation : FileManagerSectionSource.PublicFolder,
                    FolderPath = dto.FileManagerFolderPath ?? string.Empty,
                    ConnectorName = dto.FileManagerConnectorName,
                    PartitionName = dto.FileManagerPartitionName
                };
                break;
            }
            default:
                throw new DataValidationError(nameof(dto.TypeCode), $"Unknown section type");
        }

        // These shared fields are set for every section type, overwriting the DisplayName that
        // several cases already set from the same DTO value.
        result.DisplayName = dto.DisplayName;
        result.HideTitle = dto.HideTitle;
        result.Id = dto.Id;
        // The item lambda reads result, so this line has to follow the switch that assigns it.
        // Null Items becomes an empty list, and an empty list never calls FromSectionItemDto, so
        // item-less Charts or Text sections pass validation.
        result.Items = dto.Items?.Select(itemDto => FromSectionItemDto(itemDto, result)).ToList() ?? new List<BoardSectionItem>();

        return result;
    }

    /// <summary>
    /// A null code defaults to Hidden, so a Tableau section sent without a toolbar is stored as
    /// hidden. Any other unknown string throws.
    /// </summary>
    private static TableauSectionToolbar FromToolbarCode(string toolbarCode)
    {
        switch (toolbarCode)
        {
            case "hidden":
                return TableauSectionToolbar.Hidden;
            case "top":
                return TableauSectionToolbar.Top;
            case "bottom":
                return TableauSectionToolbar.Bottom;
            case null:
                return TableauSectionToolbar.Hidden;
            default:
                throw new DataValidationError(nameof(toolbarCode), "Unknown toolbar code");
        }
    }

    /// <summary>
    /// Called only from FromSectionDto, once for each item DTO, with the section being built as
    /// container. Container checks come first, so a section that cannot hold items rejects any
    /// item, even one with a valid type code.
    /// </summary>
    private static BoardSectionItem FromSectionItemDto(BoardSectionItemDto dto, BoardSection container)
    {
        if (container == null){
            throw new ArgumentNullException(nameof(container));
        }

        // For these four section kinds, a single item in the request makes the whole section
        // invalid.
        if (container is ChartsSection)
        {
            throw new DataValidationError(nameof(dto.TypeCode), "Charts section doesn't support items");
        }
        
        if (container is TableSection)
        {
            throw new DataValidationError(nameof(dto.TypeCode), "Table section doesn't support items");
        }
        
        if (container is TextSection)
        {
            throw new DataValidationError(nameof(dto.TypeCode), "Text section doesn't support items");
        }

        if (container is FileManagerSection)
        {
            throw new DataValidationError(nameof(dto.TypeCode), "FileManager section doesn't support items");
        }

        BoardSectionItem result;
        // Placeholders are accepted in any section that passed the checks above. Metric and state
        // kinds require a MetricSection, and speed-dial kinds require a SpeedDialSection.
        switch (dto.TypeCode)
        {
            case "placeholder":
            {
                result = new BoardSectionPlaceholderItem();
                break;
            }
            case "metric":
            {
                // Each kind checks its container before building the item, so an item in the wrong
                // section throws even if its other fields are valid.
                if (container is not MetricSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "Metric section item can be added only to metric section");
                }
                result = new MetricSectionItem()
                {
                    DisplayName = dto.DisplayName,
                    CatalogItemId = dto.CatalogItemId,
                    FormatDefinition = dto.FormatDefinition.FromMetricFormatDto(),
                    Icon = dto.Icon
                };
                break;
            }
            case "sharedMemoryMetric":
            {
                if (container is not MetricSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "Shared memory section item can be added only to metric section");
                }
                result = new SharedMemorySectionItem()
                {
                    DisplayName = dto.DisplayName,
                    SharedMemoryKey = dto.SharedMemoryKey,
                    FormatDefinition = dto.FormatDefinition.FromMetricFormatDto()
                };
                break;
            }
            case "state":
            {
                if (container is not MetricSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "State item can be added only to metric section");
                }
                result = new StateSectionItem()
                {
                    DisplayName = dto.DisplayName,
                    CatalogItemId = dto.CatalogItemId,
                    Icon = dto.Icon
                };
                break;
            }
            case "sharedMemoryState":
            {
                if (container is not MetricSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "Shared memory State item can be added only to metric section");
                }
                result = new SharedMemoryStateSectionItem()
                {
                    DisplayName = dto.DisplayName,
                    SharedMemoryKey = dto.SharedMemoryKey,
                    Rules = dto.Rules.FromRuleDtos()
                };
                break;
            }
            case "speedDialCatalog":
            {
                if (container is not SpeedDialSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "Speed dial catalog item can be added only to speed dial section");
                }
                result = new SpeedDialCatalogItem()
                {
                    DisplayName = dto.DisplayName,
                    Label = dto.Label,
                    CatalogItemId = dto.CatalogItemId,
                    Icon = dto.Icon,
                    UseNonDefaultParameters = dto.UseNonDefaultParameters ?? false,
                    PromptForParameters = dto.PromptForParameters ?? false,
                    Parameters = dto.Parameters?.Where(parameter => !string.IsNullOrEmpty(parameter?.Name)).Select(parameter =>
                        new SpeedDialCatalogParameter()
                        {
                            Name = parameter.Name,
                            Values = parameter.Values ?? Array.Empty<string>()
                        }).ToList() ?? new List<SpeedDialCatalogParameter>()
                };
                break;
            }
            case "speedDialServerPath":
            {
                if (container is not SpeedDialSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "Speed dial server path item can be added only to speed dial section");
                }
                // A null path type is treated as a file, the same as "file". An unknown string
                // throws.
                switch (dto.ServerPathType)
                {
                    case "folder":
                        result = new SpeedDialServerPathItem()
                        {
                            ServerPath = dto.ServerPath,
                            PathType = SpeedDialServerPathType.ServerFolder
                        };
                        break;
                    case "file":
                        result = new SpeedDialServerPathItem()
                        {
                            ServerPath = dto.ServerPath,
                            PathType = SpeedDialServerPathType.ServerFile
                        };
                        break;
                    case null:
                        result = new SpeedDialServerPathItem()
                        {
                            ServerPath = dto.ServerPath,
                            PathType = SpeedDialServerPathType.ServerFile
                        };
                        break;
                    default:
                        throw new DataValidationError(nameof(dto.ServerPathType), "Unknown server path type");
                }
                break;
            }
            case "speedDialUrl":
            {
                if (container is not SpeedDialSection)
                {
                    throw new DataValidationError(nameof(dto.TypeCode), "Speed dial url item can be added only to speed dial section");
                }
                // Only Url and Label are read. Unlike the other kinds, no DisplayName is taken
                // from the DTO.
                result = new SpeedDialUrlItem()
                {
                    Url = dto.Url,
                    Label = dto.Label
                };
                break;
            }
            default:
                throw new DataValidationError(nameof(dto.TypeCode), $"Unknown section item type");
        }

        return result;
    }

    /// <summary>
    /// Wraps a board code string in its response DTO without checking it.
    /// </summary>
    public static FreeBoardCodeDto ToFreeCodeDto(string freeBoardCode)
    {
        return new FreeBoardCodeDto()
        {
            Code = freeBoardCode
        };
    }
}
