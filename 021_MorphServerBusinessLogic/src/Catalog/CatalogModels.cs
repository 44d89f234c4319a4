/*
 * Enums that describe catalog entries and the commands attached to them. They cover an item's
 * entity type, the action a command performs, whether an entry is a command or a directory, and
 * where a command parameter's value comes from. They also give the command's target and the level
 * it applies at: row, column or general. Description attributes hold the labels shown for entity
 * types.
 */
namespace Morph.Server.BusinessLogic.Catalog;

public enum CatalogEntityType
{
    [System.ComponentModel.Description("Computed dataset")]
    ComputedDataset,

    [System.ComponentModel.Description("Transformer")]
    Transformer,

    [System.ComponentModel.Description("Workflow")]
    Workflow,

    [System.ComponentModel.Description("Exporter")]
    Exporter,

    [System.ComponentModel.Description("Computed file")]
    ComputedFile,

    [System.ComponentModel.Description("Computed web link")]
    ComputedLink,

    [System.ComponentModel.Description("Pre-computed dataset")]
    StaticDataset,

    [System.ComponentModel.Description("File")]
    StaticFile,

    [System.ComponentModel.Description("Web link")]
    StaticLink,

    [System.ComponentModel.Description("Dataset (from query)")]
    DatabaseQuery,

    [System.ComponentModel.Description("Metric")]
    Metric,

    [System.ComponentModel.Description("State")]
    State,

    [System.ComponentModel.Description("Tableau workbook view")]
    TableauAsset,

    [System.ComponentModel.Description("Power BI dashboard")]
    PowerBiAsset,

    [System.ComponentModel.Description("Remote folder")]
    RemoteFolder,

    /// <summary>
    /// Directory is the only entity type here without a Description attribute.
    /// </summary>
    Directory
}

public enum CatalogItemCommandActionType
{
    RetrieveDataset,
    RetrieveFile,
    OpenWebLink,
    RunWorkflow,
    OpenTableauView,
    OpenPowerBiView,
    /// <summary>
    /// Unknown is declared last, so its implicit value is 6, after RetrieveDataset at 0 through
    /// OpenPowerBiView at 5.
    /// </summary>
    Unknown
}

public enum CatalogItemCommandEntityType
{
    Command,
    Directory
}

public enum CatalogItemCommandParameterSource
{
    Column,
    SourceParameter,
    Constant
}

public enum CatalogItemCommandTargetType
{
    Item,
    Module,
    /// <summary>
    /// A command whose target is not known: it runs the item's default module as the item itself.
    /// </summary>
    Unknown
}

public enum CatalogItemCommandType
{
    Row,
    Column,
    General
}
