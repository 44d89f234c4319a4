/*
 * Converts board data between the API's transfer objects and the board contract model, in both
 * directions. Reading goes through ToBoard, which dispatches each section on its type code string
 * and then parses the section's items against the section just built, so an item's type is checked
 * against the kind of section it sits in. Writing goes through ToCreateBoardRequest or
 * ToUpdateBoardRequest, which both pass each section to Serialize, and Serialize calls
 * ToSectionItemDto for the items. Unrecognised section type codes become an UnknownBoardSection
 * when read, but unrecognised item type codes and unsupported sources or formats throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.FileManager;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Boards.Metric;
using Morph.CSContracts.Boards.SpeedDial;
using Morph.CSContracts.Boards.Tasks;
using Morph.CSContracts.Boards.Text;
using Morph.CSContracts.Boards.Table;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;

internal static class BoardMapper
{
	/// <summary>
	/// A null Items collection yields an empty list rather than null. HasMore is passed through
	/// unchanged so the caller can decide whether to request another page.
	/// </summary>
	public static (List<BoardListItem> Items, bool HasMore) ToBoardListModel(BoardListDto dtoData)
	{
		return (dtoData.Items?.Select(d => new BoardListItem { DisplayName = d.DisplayName, BoardCode = d.Code, Id = d.Id }).ToList() ?? [], dtoData.HasMore);
	}

	/// <summary>
	/// Sections are converted in order by the private section Parse. A null Sections list becomes
	/// an empty list, and any exception thrown for one section aborts the whole board.
	/// </summary>
	public static Board ToBoard(BoardDto dtoData)
	{
		var board = new Board
		{
			Id = dtoData.Id,
			DisplayName = dtoData.DisplayName,
			BoardCode = dtoData.Code,
		};

		board.Sections = dtoData.Sections?.ConvertAll(Parse) ?? [];
		return board;
	}

	/// <summary>
	/// The switch builds only the type-specific fields. Id, title visibility, items and the
	/// incomplete flags are applied afterwards, once for all types, so any new case only needs its
	/// own fields.
	/// </summary>
	private static BoardSection Parse(BoardSectionDto boardSectionDto)
	{
		BoardSection board;

		switch (boardSectionDto.TypeCode)
		{
			case "Metric":
				board = new MetricSection
				{
					DisplayName = boardSectionDto.DisplayName,
					RowCount = boardSectionDto.RowCount
				};
				break;
			case "SpeedDial":
				board = new SpeedDialSection
				{
					DisplayName = boardSectionDto.DisplayName,
					RowCount = boardSectionDto.RowCount
				};
				break;

			// Table and Charts sections carry either a server file path or a catalog item id,
			// selected by Source. Any Source other than "file" or "catalog", including null,
			// throws instead of producing a section with neither.
			case "Table":
				switch (boardSectionDto.Source)
				{
					case "file":
						board = new TableSection
						{
							DisplayName = boardSectionDto.DisplayName,
							Source = TableSectionSource.ServerFile,
							DsetFilePath = boardSectionDto.DsetFilePath
						};
						break;
					case "catalog":
						board = new TableSection
						{
							DisplayName = boardSectionDto.DisplayName,
							Source = TableSectionSource.CatalogItem,
							CatalogItemId = boardSectionDto.CatalogItemId
						};
						break;
					default:
						throw new Exception("Unknown section source");
				}

				break;

			case "Charts":
				switch (boardSectionDto.Source)
				{
					case "file":
						board = new ChartsSection
						{
							DisplayName = boardSectionDto.DisplayName,
							Source = ChartsSectionSource.ServerFile,
							DsetFilePath = boardSectionDto.DsetFilePath,
							ChartNames = boardSectionDto.ChartNames?.ToHashSet() ?? []
						};
						break;
					case "catalog":
						board = new ChartsSection
						{
							DisplayName = boardSectionDto.DisplayName,
							Source = ChartsSectionSource.CatalogItem,
							CatalogItemId = boardSectionDto.CatalogItemId,
							ChartNames = boardSectionDto.ChartNames?.ToHashSet() ?? []
						};
						break;
					default:
						throw new Exception("Unknown section source");
				}

				break;
			case "Text":
				// HeightUnit is always set to Lines on read. Serialize accepts only Lines and
				// writes it back as "Rows".
				var textSection = new TextSection
				{
					DisplayName = boardSectionDto.DisplayName,
					Height = boardSectionDto.Height,
					Content = boardSectionDto.Content,
					HeightUnit = TextSectionHeightUnit.Lines,
				};

				// ContentFormat must match one of the three strings exactly and is case-sensitive.
				// For example, "markdown" in lower case throws.
				textSection.ContentFormat = boardSectionDto.ContentFormat switch
				{
					"Plain" => TextSectionContentFormat.PlainText,
					"Html" => TextSectionContentFormat.Html,
					"Markdown" => TextSectionContentFormat.Markdown,
					_ => throw new Exception("Unknown ContentFormat value")
				};

				board = textSection;

				break;
			case "Issues":
				board = new IssuesSection
				{
					DisplayName = boardSectionDto.DisplayName,
					Issues = IssueMapper.ToIssueListFromCursor(boardSectionDto.Issues),
					SnoozedCount = boardSectionDto.SnoozedCount
				};
				break;
			case "Tableau":
				board = new Morph.CSContracts.Boards.Tableau.TableauSection
				{
					DisplayName = boardSectionDto.DisplayName,
					CatalogItemId = boardSectionDto.CatalogItemId,
					AssetPath = boardSectionDto.AssetPath,
					EvaluatedUrl = boardSectionDto.EvaluatedUrl,
					Toolbar = Parse(boardSectionDto.Toolbar),
					Filters = boardSectionDto.Filters?.Select(e => new KeyValuePair<string, string>(e.Name, e.Value)).ToList() ?? []
				};
				break;
			case "PowerBi":
				board = new Morph.CSContracts.Boards.PowerBi.PowerBiSection
				{
					DisplayName = boardSectionDto.DisplayName,
					CatalogItemId = boardSectionDto.CatalogItemId,
					AssetPath = boardSectionDto.AssetPath,
					EvaluatedUrl = boardSectionDto.EvaluatedUrl
				};
				break;
			case "Tasks":
				board = new TasksSection
				{
					DisplayName = boardSectionDto.DisplayName,
					Source = boardSectionDto.Source == "personal" ? TasksSectionSource.NoGroupTasks : TasksSectionSource.GroupTasks,
					GroupName = boardSectionDto.GroupName,
				};
				break;
                        case "FileManager":
                                board = new FileManagerSection
                                {
                                        DisplayName = boardSectionDto.DisplayName,
                                        Source = boardSectionDto.FileManagerSource == "connector" ? FileManagerSectionSource.RemoteLocation : FileManagerSectionSource.PublicFolder,
                                        FolderPath = boardSectionDto.FileManagerFolderPath ?? string.Empty,
                                        ConnectorName = boardSectionDto.FileManagerConnectorName,
                                        PartitionName = boardSectionDto.FileManagerPartitionName
                                };
                                break;
                        // Unlike an unknown item type, an unknown section type does not fail the
                        // board. It is kept as a placeholder section, and Serialize writes it back
                        // with type code "Unknown".
                        default:
                                board = new UnknownBoardSection
                                {
                                        DisplayName = boardSectionDto.DisplayName
                                };
                                break;
                }

		// DisplayName is assigned again here for every section type, so this line, not the one in
		// each initializer, decides the final value.
		board.Id = boardSectionDto.Id;
		board.DisplayName = boardSectionDto.DisplayName;
		board.HideTitle = boardSectionDto.HideTitle;

		// The section is passed into each item parse so that the item's type can be checked
		// against it. ValidateItemTypes then runs on the complete list, and a false result rejects
		// the whole section.
		if (board is BoardSectionWithItems sectionWithItems)
		{
			sectionWithItems.Items = boardSectionDto.Items?.Select(e => Parse(e, board)).ToList() ?? [];

			if (!sectionWithItems.ValidateItemTypes())
			{
				throw new Exception($"Invalid board items types returned by API for type=${sectionWithItems.GetType()}");
			}
		}
		else if (boardSectionDto.Items is { } && (boardSectionDto.Items.Any()))
		{
			throw new Exception($"Something wrong with section type code \"{boardSectionDto.TypeCode}\". Probably section metadata was not parsed correctly, because items were returned for a board section without any items");
		}

		// A missing Incomplete flag is read as false. ConfigurationError is copied as is, null
		// included.
		if (board is IBoardItemCanBeIncomplete incompatibleSection)
		{
			incompatibleSection.IsIncomplete = boardSectionDto.Incomplete ?? false;
			incompatibleSection.ConfigurationError = boardSectionDto.ConfigurationError;
		}

		return board;
	}

	/// <summary>
	/// Unlike the matching Serialize overload, which throws, this never throws. Any value other
	/// than "bottom" or "top", null included, gives Always.
	/// </summary>
	private static TableauSectionToolbar Parse(string toolbarData)
	{
		return toolbarData switch
		{
			"on" => TableauSectionToolbar.Always,
			"bottom" => TableauSectionToolbar.Bottom,
			"top" => TableauSectionToolbar.Top,
			_ => TableauSectionToolbar.Always
		};
	}

	/// <summary>
	/// Table and Text sections reject every item before the type code is looked at, so even a
	/// placeholder item throws there.
	/// </summary>
	private static BoardSectionItem Parse(BoardSectionItemDto item, BoardSection section)
	{
		if (section is TableSection)
		{
			throw new Exception("There cannot be board items in a Table section");
		}

		if (section is TextSection)
		{
			throw new Exception("There cannot be board items in a Text section");
		}

		BoardSectionItem result;

		switch (item.TypeCode)
		{
			// "placeholder" and "unknown" both produce the same placeholder item, and
			// ToSectionItemDto writes either one back as "placeholder".
			case "placeholder":
			case "unknown":
				result = new BoardSectionPlaceholderItem();
				break;

			// Metric and sharedMemory items are accepted only in a MetricSection. catalogItem,
			// serverPath and url items are accepted only in a SpeedDialSection.
			case "metric":
				if (section is not MetricSection)
				{
					throw new Exception("Board has received a item of \"metric\" type which is not supported for this type of board section");
				}

				result = new MetricSectionItem
				{
					DisplayName = item.DisplayName,
					CatalogItemId = item.CatalogItemId,
					FormatDefinition = CatalogDtoMapper.MapFormatToItem(item.FormatDefinition),
					Value = CatalogDtoMapper.MapComputedMetric(item.MetricValue)!,
					Icon = item.Icon,
				};
				break;

			case "sharedMemory":
				if (section is not MetricSection)
				{
					throw new Exception("Board has received a item of \"sharedMemory\" type which is not supported for this type of board section");
				}

				result = new SharedMemorySectionItem
				{
					DisplayName = item.DisplayName,
					SharedMemoryKey = item.SharedMemoryKey ?? throw new Exception("Board item of type \"sharedMemory\" did not contain sharedMemoryKey property"),
					Value = CatalogDtoMapper.MapComputedMetric(item.MetricValue),
					FormatDefinition = CatalogDtoMapper.MapFormatToItem(item.FormatDefinition),
				};
				break;

			case "catalogItem":
				if (section is not SpeedDialSection)
				{
					throw new Exception("Board has received a item of \"catalogItem\" type which is not supported for this type of board section");
				}

				result = new SpeedDialCatalogItem
				{
					DisplayName = item.DisplayName,
					Label = item.Label,
					CatalogItemId = item.CatalogItemId,
					Icon = item.Icon,
					ResultType = CatalogDtoMapper.ParseResultType(item.CatalogItemResultTypeCode),
					UseNonDefaultParameters = item.UseNonDefaultParameters ?? false,
					PromptForParameters = item.PromptForParameters ?? false,
					Parameters = item.Parameters?.Select(p => new SpeedDialCatalogParameter { Name = p.Name, Values = p.Values ?? [] }).ToList() ?? [],
				};
				break;

			case "serverPath":
				if (section is not SpeedDialSection)
				{
					throw new Exception("Board has received a item of \"serverPath\" type which is not supported for this type of board section");
				}

				result = new SpeedDialServerPathItem
				{
					ServerPath = item.ServerPath ?? throw new Exception("Board item of type \"serverPath\" did not contain serverPath property"),
					PathType = item.ServerPathType switch
					{
						"file" => SpeedDialServerPathType.ServerFile,
						"folder" => SpeedDialServerPathType.ServerFolder,
						_ => throw new Exception($"Unknown item type code \"{item.ServerPathType}\")")
					}
				};
				break;

			case "url":
				if (section is not SpeedDialSection)
				{
					throw new Exception("Board has received a item of \"url\" type which is not supported for this type of board section");
				}

				result = new SpeedDialUrlItem
				{
					Url = item.Url!, Label = item.Label!,
				};
				break;

			// Item types have no fallback, unlike sections. One unrecognised item code fails the
			// section and therefore the whole board.
			default:
				throw new Exception($"Unknown item type code \"{item.TypeCode}\" received from API.");
		}

		// This mirrors the section-level handling: a null Incomplete flag becomes false.
		if (result is IBoardItemCanBeIncomplete incompatibleItem)
		{
			incompatibleItem.IsIncomplete = item.Incomplete ?? false;
			incompatibleItem.ConfigurationError = item.ConfigurationError;
		}

		return result;
	}

	/// <summary>
	/// The create request carries BoardCode but no Id. The update request carries Id but no
	/// BoardCode.
	/// </summary>
	public static CreateBoardRequestDto ToCreateBoardRequest(Board board)
	{
		return new CreateBoardRequestDto { BoardCode = board.BoardCode, DisplayName = board.DisplayName, Sections = board.Sections?.Select(Serialize).ToList() ?? [] };
	}

	/// <summary>
	/// Only the fields that each section type sends back to the API are written. For example,
	/// Issues writes only its type code, and Tableau writes its catalog item id and toolbar but not
	/// its asset path, URL or filters.
	/// </summary>
	private static BoardSectionDto Serialize(BoardSection section)
	{
		var dtoData = new BoardSectionDto { Id = section.Id, DisplayName = section.DisplayName, HideTitle = section.HideTitle };

		switch (section)
		{
			case MetricSection metricSection:
				dtoData.TypeCode = "Metric";
				dtoData.RowCount = metricSection.RowCount;
				break;

			case SpeedDialSection dialSection:
				dtoData.TypeCode = "SpeedDial";
				dtoData.RowCount = dialSection.RowCount;
				break;

			case TableSection tableSection:
				dtoData.TypeCode = "Table";
				switch (tableSection.Source)
				{
					case TableSectionSource.ServerFile:
						dtoData.Source = "file";
						dtoData.DsetFilePath = tableSection.DsetFilePath;
						break;
					case TableSectionSource.CatalogItem:
						dtoData.Source = "catalog";
						dtoData.CatalogItemId = tableSection.CatalogItemId;
						break;
					default:
						throw new Exception("Unknown section source");
				}

				break;

			case ChartsSection chartsSection:
				dtoData.TypeCode = "Charts";
				switch (chartsSection.Source)
				{
					case ChartsSectionSource.ServerFile:
						dtoData.Source = "file";
						dtoData.DsetFilePath = chartsSection.DsetFilePath;
						dtoData.ChartNames = chartsSection.ChartNames?.ToArray();
						break;
					case ChartsSectionSource.CatalogItem:
						dtoData.Source = "catalog";
						dtoData.CatalogItemId = chartsSection.CatalogItemId;
						dtoData.ChartNames = chartsSection.ChartNames?.ToArray();
						break;
					default:
						throw new Exception("Unknown section source");
				}

				break;

			case TextSection textSection:
				dtoData.TypeCode = "Text";
				dtoData.ContentFormat = textSection.ContentFormat switch
				{
					TextSectionContentFormat.PlainText => "Plain",
					TextSectionContentFormat.Html => "Html",
					TextSectionContentFormat.Markdown => "Markdown",
					_ => throw new Exception("Unknown ContentFormat value")
				};
				dtoData.Content = textSection.Content;
				dtoData.Height = textSection.Height;
				dtoData.HeightUnit = "Rows";
				if (textSection.HeightUnit != TextSectionHeightUnit.Lines)
				{
					// The check comes after the fields are filled in, but the exception discards
					// dtoData, so a non-Lines unit never reaches a request.
					throw new Exception($"Unsupported text section height unit value");
				}

				break;
			case IssuesSection issuesSection:
				dtoData.TypeCode = "Issues";
				break;
			// These two cases match by type test plus cast instead of a typed pattern. Like every
			// case, they are tried in order, after IssuesSection and before UnknownBoardSection.
			case var _ when section is Morph.CSContracts.Boards.Tableau.TableauSection:
				var tableauSection = (Morph.CSContracts.Boards.Tableau.TableauSection)section;
				dtoData.TypeCode = "Tableau";
				dtoData.CatalogItemId = tableauSection.CatalogItemId;
				dtoData.Toolbar = Serialize(tableauSection.Toolbar);
				break;
			case var _ when section is Morph.CSContracts.Boards.PowerBi.PowerBiSection:
				var powerBiSection = (Morph.CSContracts.Boards.PowerBi.PowerBiSection)section;
				dtoData.TypeCode = "PowerBi";
				dtoData.CatalogItemId = powerBiSection.CatalogItemId;
				break;
			case UnknownBoardSection unknownBoardSection:
				dtoData.TypeCode = "Unknown";
				break;
			case TasksSection tasksSection:
				dtoData.TypeCode = "Tasks";
				dtoData.Source = tasksSection.Source == TasksSectionSource.NoGroupTasks ? "personal" : "group";
				dtoData.GroupName = tasksSection.GroupName;
				break;
                        case FileManagerSection fileManagerSection:
                                dtoData.TypeCode = "FileManager";
                                dtoData.FileManagerSource = fileManagerSection.Source == FileManagerSectionSource.RemoteLocation ? "connector" : "workspace";
                                dtoData.FileManagerFolderPath = fileManagerSection.FolderPath;
                                dtoData.FileManagerConnectorName = fileManagerSection.ConnectorName;
                                dtoData.FileManagerPartitionName = fileManagerSection.PartitionName;
                                break;
                        // Unlike reading, writing has no fallback: a section type with no case
                        // here throws.
                        default:
                                throw new Exception($"Unknown board section type");
                }

		if (section is BoardSectionWithItems sectionWithItems)
		{
			// Items are converted before the validation below, so an unsupported item type throws
			// from ToSectionItemDto before ValidateItemTypes runs.
			dtoData.Items = sectionWithItems.Items?.Select(ToSectionItemDto).ToList() ?? [];

			if (!sectionWithItems.ValidateItemTypes())
			{
				throw new Exception($"Invalid board items types returned by API for type=${sectionWithItems.GetType()}");
			}
		}

		return dtoData;
	}

	/// <summary>
	/// This is the inverse of the toolbar Parse for the three known states. A value outside them
	/// throws here, whereas reading would quietly default to Always.
	/// </summary>
	private static string Serialize(TableauSectionToolbar toolbarState)
	{
		return toolbarState switch
		{
			TableauSectionToolbar.Always => "on",
			TableauSectionToolbar.Bottom => "bottom",
			TableauSectionToolbar.Top => "top",
			_ => throw new Exception("Unexpected value for board Tableau section toolbar mode")
		};
	}

	/// <summary>
	/// Computed values such as a metric's Value are not written back, only the configuration that
	/// identifies and formats the item. Incomplete flags and configuration errors are not written
	/// either.
	/// </summary>
	public static BoardSectionItemDto ToSectionItemDto(BoardSectionItem item)
	{
		var dtoData = new BoardSectionItemDto();

		switch (item)
		{
			case BoardSectionPlaceholderItem placeholderItem:
				dtoData.TypeCode = "placeholder";
				break;

			case MetricSectionItem metricItem:
				dtoData.TypeCode = "metric";
				dtoData.CatalogItemId = metricItem.CatalogItemId;
				dtoData.DisplayName = metricItem.DisplayName;
				dtoData.FormatDefinition = CatalogDtoMapper.MapMetricFormat(metricItem.FormatDefinition);
				break;

			case SharedMemorySectionItem sharedVariableItem:
				dtoData.TypeCode = "sharedMemory";
				dtoData.DisplayName = sharedVariableItem.DisplayName;
				dtoData.SharedMemoryKey = sharedVariableItem.SharedMemoryKey;
				dtoData.FormatDefinition = CatalogDtoMapper.MapMetricFormat(sharedVariableItem.FormatDefinition);
				break;

			case SpeedDialCatalogItem catalogItem:
				dtoData.TypeCode = "catalogItem";
				dtoData.DisplayName = catalogItem.DisplayName;
				dtoData.Label = catalogItem.Label;
				dtoData.CatalogItemId = catalogItem.CatalogItemId;
				dtoData.UseNonDefaultParameters = catalogItem.UseNonDefaultParameters;
				dtoData.PromptForParameters = catalogItem.PromptForParameters;
				// A null parameter list stays null in the output here. Reading turns a null list
				// into an empty one.
				dtoData.Parameters = catalogItem.Parameters?.Select(p => new BoardShortcutParameterDto { Name = p.Name, Values = p.Values }).ToArray();
				break;

			case SpeedDialServerPathItem serverPathItem:
				dtoData.TypeCode = "serverPath";
				dtoData.ServerPath = serverPathItem.ServerPath;
				dtoData.ServerPathType = serverPathItem.PathType switch
				{
					SpeedDialServerPathType.ServerFile => "file",
					SpeedDialServerPathType.ServerFolder => "folder",
					_ => throw new Exception($"Unknown server path type")
				};
				break;

			case SpeedDialUrlItem urlItem:
				dtoData.TypeCode = "url";
				dtoData.Url = urlItem.Url;
				dtoData.Label = urlItem.Label;
				break;

			// This throws for any item type that has no case above.
			default:
				throw new Exception($"Unknown item type code");
		}

		return dtoData;
	}

	/// <summary>
	/// This uses the same section serialization as ToCreateBoardRequest, so both requests accept
	/// and reject the same section and item types.
	/// </summary>
	public static UpdateBoardRequestDto ToUpdateBoardRequest(Board board)
	{
		return new UpdateBoardRequestDto { Id = board.Id, DisplayName = board.DisplayName, Sections = board.Sections?.Select(Serialize).ToList() ?? [] };
	}
}
