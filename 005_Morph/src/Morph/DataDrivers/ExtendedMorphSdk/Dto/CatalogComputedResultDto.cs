using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// Points at the table and column that a scalar result is read from.
/// </summary>
[DataContract]
public sealed class CatalogComputedResultDto
{
	/// <summary>
	///     Name of the table where the scalar value is taken from.
	/// </summary>
	[DataMember(Name = "table")]
	public string Table { get; set; }

	/// <summary>
	///     Name of the column where the scalar value is taken from.
	/// </summary>
	[DataMember(Name = "column")]
	public string Column { get; set; }
}
