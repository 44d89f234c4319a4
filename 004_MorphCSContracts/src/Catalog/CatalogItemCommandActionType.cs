using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes different types of actions that can be executed from the catalog item
/// </summary>
public enum CatalogItemCommandActionType
{
	/// <summary>
	/// Open the tables preview (including pre-computed catalog items stored at a database or the computed items based on those pre-computed)
	/// </summary>
	[Description("Retrieve dataset")]
	RetrieveDataset = 0,

	/// <summary>
	/// Get the list of files, or open all files from the files group
	/// </summary>
	[Description("Retrieve file")]
	RetrieveFile = 1,

	/// <summary>
	/// Open web page, either predefined web page or the web page based on the fetched data
	/// </summary>
	[Description("Open web link")]
	OpenWebLink = 2,

	/// <summary>
	/// Run the workflow, predefined workflow, or the workflow based on the data retrieved from the standard or custom query
	/// </summary>
	[Description("Run workflow")]
	RunWorkflow = 3,

	/// <summary>
	/// Open a view in Tableau, either predefined view or the view based on the data retrieved from the standard or custom query
	/// </summary>
	[Description("Open Tableau workbook view")]
	OpenTableauView = 4,

	/// <summary>
	/// Open page in Power BI, either predefined page or the page based on the data retrieved from the standard or custom query
	/// </summary>

	[Description("Open PowerBI report or dashboard")]
	OpenPowerBiView = 5,

	/// <summary>
	/// Transform and materialize the data at the target database based on the standard query and predefined settings
	/// </summary>
	[Description("Transform dataset")]
	TransformDataset = 6,

	/// <summary>
	/// Retrieve the data for particular data asset and perform write action based on predefined settings
	/// </summary>
	[Description("Export dataset")]
	ExportDataset = 7,

	/// <summary>
	/// Unknown is numbered last at 8, not 0, so a default or zero value reads as RetrieveDataset
	/// rather than Unknown. Keep explicit numbers when adding actions, since stored values depend
	/// on them.
	/// </summary>
	[Description("Unknown action")]
	Unknown = 8,
	// The actions another version of the catalog client reads and writes (new values after the last).
	[Description("Run")]
	Run = 9,
	[Description("Open")]
	Open = 10,
	[Description("Download")]
	Download = 11,
	[Description("Send")]
	Send = 12,
	[Description("Copy")]
	Copy = 13,
	[Description("Move")]
	Move = 14,
	[Description("Delete")]
	Delete = 15,
	[Description("Run next")]
	RunNext = 16,
	// The actions the desktop's catalog item menu and command list read (new values after the last): a new
	// dataset command (listed, not enabled), the two that open the item dialog with a new Morph script or a
	// script reference, and a unit (its editing is not offered).
	[Description("New dataset command")]
	NewDatasetCommand = 17,
	[Description("New Morph script dataset")]
	DatasetNewMorphScript = 18,
	[Description("New script reference dataset")]
	DatasetNewScriptReferenceCommand = 19,
	[Description("Unit")]
	Unit = 20,
	// The actions the desktop's catalog command dialog offers that have no case above (new values after the
	// last): a report item's default action, the three actions of a special target (the default program, the
	// web browser, an executable), and the action that makes a run command (CatalogCommandControl).
	[Description("Open report")]
	OpenReport = 21,
	[Description("Start default program")]
	StartDefaultProgram = 22,
	[Description("Start web browser")]
	StartWebBrowser = 23,
	[Description("Start executable")]
	StartExecutable = 24,
	[Description("Sort")]
	Sort = 25,
}
