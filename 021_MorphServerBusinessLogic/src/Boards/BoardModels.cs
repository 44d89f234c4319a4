/*
 * Defines the enums and small interfaces that board sections share. The enums cover sources for
 * table, chart and file-manager sections, speed-dial path types, and text formats and height
 * units. The interfaces flag incomplete sections, carry configuration error text and hold row
 * counts. Description attributes hold the display label for each value.
 */
using System.ComponentModel;

namespace Morph.Server.BusinessLogic.Boards;

public enum TableSectionSource
{
    [Description("DSET file")] ServerFile,
    [Description("Catalog item")] CatalogItem
}

public enum ChartsSectionSource
{
    [Description("DSET file")] ServerFile,
    [Description("Catalog item")] CatalogItem
}

public enum FileManagerSectionSource
{
    [Description("Public folder")] PublicFolder,
    [Description("Remote location")] RemoteLocation
}

public enum SpeedDialServerPathType
{
    [Description("Server folder")] ServerFolder,
    [Description("Server file")] ServerFile
}

public enum TextSectionContentFormat
{
    [Description("Plain text")] PlainText,
    [Description("Markdown")] Markdown,
    [Description("HTML")] Html
}

public enum TextSectionHeightUnit
{
    [Description("Lines")] Lines
}

/// <summary>
/// ICanBeIncomplete exposes a read-only flag, while IHasConfigurationError lets callers also set
/// the error text.
/// </summary>
public interface ICanBeIncomplete
{
    bool IsIncomplete { get; }
}

public interface IHasConfigurationError
{
    string ConfigurationError { get; set; }
}

public interface ISectionWithRowCount
{
    int? RowCount { get; set; }
    int ItemsInRow { get; }
}
