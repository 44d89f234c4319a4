namespace Morph.CSContracts.Catalog;

/// <summary>
/// The role of the data within the data asset
/// </summary>
public enum FieldDataRole
{
	/// <summary>
	/// Zero value, so an unset or default field reads as Unspecified rather than any real role.
	/// </summary>
	Unspecified = 0,

	/// <summary>
	/// Description or provisioning of categorical values
	/// </summary>
	Dimension = 1,

	/// <summary>
	/// Description or provisioning of numeric values based on measurements rather than dimensions/categories
	/// </summary>
	Metric = 2,

	/// <summary>
	/// Description or provisioning of text strings or ID's
	/// </summary>
	Attribute = 3,
	/// <summary>
	/// A field the server sends with no role (another version of the catalog client reads it so).
	/// </summary>
	Metadata = 4,
	/// <summary>
	/// A field the dataset of an item brings that its metadata did not hold yet (the in-process catalog shim of the
	/// server adds it so).
	/// </summary>
	Data = 5,
	/// <summary>
	/// A field whose values identify the rows (the desktop's field editor offers it).
	/// </summary>
	PrimaryKey = 6,
	/// <summary>
	/// A field left out of the data asset's use (the desktop's field editor offers it).
	/// </summary>
	Exclusion = 7,
}
