namespace Morph.CSContracts.Catalog;

/// <summary>
/// A type of field data
/// </summary>
public enum FieldDataType
{
	/// <summary>
	/// Unspecified is zero and is the default for an unset field; Mixed covers columns whose values
	/// have more than one type.
	/// </summary>
	Unspecified = 0,
	Number = 1,
	Text = 2,
	Date = 3,
	Boolean = 4,
	UID = 5,
	Mixed = 6,
	// The name another version of the catalog client reads for an unset type.
	Unknown = Unspecified,
}
