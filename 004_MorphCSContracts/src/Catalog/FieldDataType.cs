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
	// Whole numbers, a set of named values and binary content: the types the desktop's field editor offers
	// beside Number (its decimals), Text, Date and Boolean.
	Integer = 7,
	Enumeration = 8,
	BinaryResource = 9,
	// The name another version of the catalog client reads for an unset type.
	Unknown = Unspecified,
}
