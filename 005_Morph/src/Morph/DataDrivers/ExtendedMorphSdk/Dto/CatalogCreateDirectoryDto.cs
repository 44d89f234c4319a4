using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
///     Represents a request to create a directory inside a directory in the Catalog
/// </summary>
[DataContract]
public sealed class CatalogCreateDirectoryDto
{
	/// <summary>
	///     Name of the directory
	/// </summary>
	[DataMember(Name = "name")]
	public string Name { get; set; }
}
