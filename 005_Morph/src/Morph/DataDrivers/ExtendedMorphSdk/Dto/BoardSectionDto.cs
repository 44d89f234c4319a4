using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// A single flat contract for every section type; only the fields that belong to TypeCode are
/// meaningful, and the rest stay null.
/// </summary>
[DataContract]
public class BoardSectionDto
{
	/// <summary>Type of the section.</summary>
	[DataMember(Name = "typeCode")]
	public string TypeCode { get; set; } = string.Empty;

	///<summary>User-defined title of the section.</summary>
	[DataMember(Name = "displayName")]
	public string DisplayName { get; set; } = string.Empty;

	///<summary>Whether the section's title should be hidden.</summary>
	[DataMember(Name = "hideTitle")]
	public bool HideTitle { get; set; }

	///<summary>ID of the catalog item.</summary>
	[DataMember(Name = "id")]
	public System.Nullable<Guid> Id { get; set; }

	///<summary>[Only available for Table sections] Number of rows in the dataset.</summary>
	[DataMember(Name = "rowCount")]
	public System.Nullable<int> RowCount { get; set; }

	///<summary>[Only available for Table sections] Source of the data. Either a server file or a catalog item.</summary>
	[DataMember(Name = "source")]
	public string Source { get; set; }

	///<summary>[Only available for Table sections when loading from a server dataset] Path to the data on the Morph Server.</summary>
	[DataMember(Name = "dsetFilePath")]
	public string DsetFilePath { get; set; }

	///<summary>[Only available for Table sections when loading from a catalog item] Unique identifier of the catalog item.</summary>
	[DataMember(Name = "catalogItemId")]
	public System.Nullable<Guid> CatalogItemId { get; set; }

	///<summary>[Only available for Charts sections] Names of charts to be displayed.</summary>
	[DataMember(Name = "chartNames")]
	public string[] ChartNames { get; set; }

	///<summary>[Only available for Text sections] Text content of the section.</summary>
	[DataMember(Name = "content")]
	public string Content { get; set; }

	///<summary>[Only available for Text sections] Format of the text. html, markdown or plainText.</summary>
	[DataMember(Name = "contentFormat")]
	public string ContentFormat { get; set; }

	///<summary>[Only available for Text sections] Height of the area reserved for content within the section.</summary>
	[DataMember(Name = "height")]
	public System.Nullable<double> Height { get; set; }

	///<summary>[Only available for Text sections] Measurement unit for the height property.</summary>
	[DataMember(Name = "heightUnit")]
	public string HeightUnit { get; set; }

	///<summary>[Only available for Issues sections] Cursor to fetch a list of issues to be displayed.</summary>
	[DataMember(Name = "issues")]
	public IssueListCursorDto Issues { get; set; } = new IssueListCursorDto();

	///<summary>[Only available for Issues sections] Number of snoozed issues.</summary>
	[DataMember(Name = "snoozedCount")]
	public System.Nullable<int> SnoozedCount { get; set; }

	///<summary>[Only available for Tableau sections] Path to the .twb inside a .twbx.</summary>
	[DataMember(Name = "assetPath")]
	public string AssetPath { get; set; }

	/// <summary>
	/// Tableau fields come after this one; which are filled depends on the section's TypeCode.
	/// </summary>
	[DataMember(Name = "evaluatedUrl")]
	public string EvaluatedUrl { get; set; }

	/// <summary>
	/// Null rather than empty when the section has no filters.
	/// </summary>
	[DataMember(Name = "filters")]
	public CatalogTableauRenderedFilterDto[] Filters { get; set; }

	/// <summary>
	/// Holds one of the TableauSectionToolbarCodes values.
	/// </summary>
	[DataMember(Name = "toolbar")]
	public string Toolbar { get; set; }

	/// <summary>
	/// Tasks group name; it is expected alongside a TasksSectionSource value.
	/// </summary>
	[DataMember(Name = "groupName")]
	public string GroupName { get; set; }

	/// <summary>
	/// Holds a FileManagerSectionLocationMode value; the folder, connector and partition fields
	/// below depend on it.
	/// </summary>
	[DataMember(Name = "fileManagerSource")]
	public string FileManagerSource { get; set; }

	[DataMember(Name = "fileManagerFolderPath")]
	public string FileManagerFolderPath { get; set; }

	[DataMember(Name = "fileManagerConnectorName")]
	public string FileManagerConnectorName { get; set; }

	[DataMember(Name = "fileManagerPartitionName")]
	public string FileManagerPartitionName { get; set; }

	/// <summary>[Only available for Tableau sections] Where to position the toolbar.</summary>
	public class TableauSectionToolbarCodes
	{
		/// <summary>
		/// These wire strings are compared exactly, so changing their case breaks round-tripping.
		/// </summary>
		public const string Hidden = "hidden";

		public const string Top = "top";

		public const string Bottom = "bottom";
	}

	/// <summary>List of available section types.</summary>
	public static class BoardSectionTypes
	{
		/// <summary>
		/// The type codes are PascalCase, unlike the camelCase codes used for items and formats.
		/// </summary>
		public const string Metric = "Metric";

		public const string SpeedDial = "SpeedDial";

		public const string Table = "Table";

		public const string Charts = "Charts";

		public const string Text = "Text";

		public const string Issues = "Issues";

		public const string Tableau = "Tableau";

		public const string PowerBi = "PowerBi";

		public const string Tasks = "Tasks";

		public const string FileManager = "FileManager";

		/// <summary>
		/// Fallback type code for sections this client does not recognise.
		/// </summary>
		public const string Unknown = "Unknown";
	}

	/// <summary>Source of charts for the Charts section.</summary>
	public static class ChartsSectionSource
	{
		public const string ServerFile = "serverFile";

		public const string CatalogItem = "catalogItem";
	}

	/// <summary>
	/// File manager location: a public server folder or a remote connector location.
	/// </summary>
	public static class FileManagerSectionLocationMode
	{
		public const string PublicFolder = "publicFolder";

		public const string RemoteLocation = "remoteLocation";
	}

	/// <summary>Source of the data for the Table section.</summary>
	public static class TableSectionSource
	{
		public const string ServerFile = "serverFile";

		public const string CatalogItem = "catalogItem";
	}

	/// <summary>List of tasks groups for the Tasks section.</summary>
	public static class TasksSectionSource
	{
		public const string NoGroupTasks = "noGroupTasks";

		public const string GroupTasks = "groupTasks";
	}

	/// <summary>List of available formats for text for the Text section.</summary>
	public static class TextSectionContentFormat
	{
		public const string PlainText = "plainText";

		public const string Html = "html";

		public const string Markdown = "markdown";
	}

	/// <summary>List of available measurement units for heights for the Text section.</summary>
	public static class TextSectionHeightUnit
	{
		public const string Lines = "lines";
	}

	/// <summary>
	/// Starts as an empty list; it is used by the Metric and SpeedDial sections.
	/// </summary>
	[DataMember(Name = "items")]
	public List<BoardSectionItemDto> Items { get; set; } = new List<BoardSectionItemDto>();

	/// <summary>
	/// Nullable so the server can leave it out; null is not the same as false.
	/// </summary>
	[DataMember(Name = "incomplete")]
	public System.Nullable<bool> Incomplete { get; set; }

	/// <summary>
	/// Non-null when the section could not be configured; the type-specific fields may then be
	/// incomplete.
	/// </summary>
	[DataMember(Name = "configurationError")]
	public string ConfigurationError { get; set; }
}
