using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes the type of the results provided by the asset, applicable to Catalog Schema (Editor only) and Catalog Interface (Editor and ACR)
/// </summary>
public enum CatalogResultType
{
	/// <summary>
	/// Numbers are not in declaration order: ComputedDataset is 0, so a default value means
	/// ComputedDataset. Unknown is 15, not zero.
	/// </summary>
	[Description("Transformer")]
	Transformer = 1,

	[Description("Computed file")]
	ComputedFile = 2,

	[Description("Computed dataset")]
	ComputedDataset = 0,

	/// <summary>
	/// Static members show as "Pre-computed dataset", "File" and "Web link" rather than their
	/// member names.
	/// </summary>
	[Description("Pre-computed dataset")]
	StaticDataset = 3,

	[Description("File")]
	StaticFile = 4,

	[Description("Remote folder")]
	RemoteFolder = 5,

	[Description("Computed web link")]
	ComputedUrl = 6,

	[Description("Web link")]
	StaticUrl = 7,

	[Description("Dataset (from query)")]
	DatabaseQuery = 8,

	[Description("Workflow")]
	Workflow = 9,

	[Description("Exporter")]
	Exporter = 10,

	[Description("Metric")]
	Metric = 11,

	[Description("State")]
	State = 12,

	[Description("Tableau workbook view")]
	TableauAsset = 13,

	[Description("Power BI dashboard")]
	PowerBiAsset = 14,

	[Description("Unknown item")]
	Unknown = 15,
	// Kinds another version of the catalog client names that this version has no case for (new values after the last).
	[Description("Dataset")]
	Dataset = 16,
	[Description("TelvoTraset")]
	TelvoTraset = 17,
	[Description("Web API")]
	WebAPI = 18,
	[Description("Video lesson")]
	VideoLesson = 19,
	// Kinds the desktop main tabs open: a database and a connector repository (the catalog item dialog), a
	// workflow process (the process item dialog); new values after the last.
	[Description("Database")]
	Database = 20,
	[Description("Connector repository")]
	DataConnectorRepository = 21,
	[Description("Workflow process")]
	WorkflowProcess = 22,
	// The analysis results the catalog browser's item list previews (CatalogItemViewModel.IsPreviewable); new values after the last.
	[Description("Table")]
	Table = 23,
	[Description("Chart")]
	Chart = 24,
	[Description("Cross table")]
	CrossTable = 25,
	// An OpenDocument spreadsheet sheet, which the catalog picker adds to its types on request; new value after the last.
	[Description("ODS sheet")]
	OdsSheet = 26,
	// The automations the desktop's add-action panel offers from the catalog (OpenActionControl.ResultTypes); new values after the last.
	[Description("Automation")]
	Automation = 27,
	[Description("Embedded automation")]
	EmbeddedAutomation = 28,
	// The kinds the desktop catalog page's new-item menu creates (Views.CatalogPage); new values after the last.
	[Description("Connection")]
	Connection = 29,
	[Description("Collection")]
	Collection = 30,
	[Description("Controller")]
	Controller = 31,
	[Description("File watcher")]
	FileWatcher = 32,
	[Description("Data driver")]
	DataDriver = 33,
	[Description("File type")]
	FileType = 34,
	[Description("Glossary")]
	Glossary = 35,
	[Description("Dashboard")]
	Dashboard = 36,
	[Description("Mailbox")]
	Mailbox = 37,
	[Description("Report")]
	Report = 38,
	[Description("AI model")]
	AiModel = 39,
	[Description("AI agent")]
	AiAgent = 40,
	[Description("Data export")]
	DataExport = 41,
	[Description("File copy profile")]
	FileCopyProfile = 42,
	// The names the main tabs read for a workflow (opened as a project), a web link (opened as its URL) and a
	// remote folder (opened in the file manager).
	WorkflowProject = Workflow,
	DashboardItem = StaticUrl,
	Directory = RemoteFolder,
	// The names the desktop file manager adds a file or folder to the catalog under.
	File = StaticFile,
	Folder = RemoteFolder,
}
