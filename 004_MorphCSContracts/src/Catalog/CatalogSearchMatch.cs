using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes how a specific catalog item was matched in catalog items search
/// </summary>
public enum CatalogSearchMatch
{
	/// <summary>
	/// Labels come from Description attributes; DisplayName shows as "Name" and the metadata
	/// members show as "Field ..." labels.
	/// </summary>
	[Description("Full path")]
	FullPath = 0,

	[Description("Icon")]
	Icon = 1,

	[Description("Project path")]
	ProjectPath = 2,

	[Description("Certified By")]
	CertifiedBy = 3,

	[Description("Name")]
	DisplayName = 4,

	[Description("Long Description")]
	LongDescription = 5,

	[Description("Short Description")]
	ShortDescription = 6,

	[Description("Created By")]
	CreatedBy = 7,

	[Description("Last edited By")]
	LastEditedBy = 8,

	[Description("Field name")]
	MetadataFieldName = 9,

	[Description("Field description")]
	MetadataFieldDescription = 10,

	[Description("Command name")]
	CommandName = 11,
	// The matches another version of the catalog client reads (Name is DisplayName; the others
	// are new values after the last).
	[Description("Name")]
	Name = DisplayName,
	[Description("URL")]
	URL = 12,
	[Description("Path")]
	Path = 13,
	[Description("Data source")]
	DataSource = 14,
	[Description("Description")]
	Description = 15,
	[Description("Field")]
	Field = 16,
	[Description("Analysis view")]
	AnalysisView = 17,
	[Description("Query")]
	Query = 18,
	[Description("Command target")]
	Parameter_Value = 19,
	[Description("Command parameter")]
	CommandParameter = 20,
}
