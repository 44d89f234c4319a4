using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
///     Represents a request to save database query
/// </summary>
[DataContract]
public sealed class CatalogDatabaseQueryDto
{
	/// <summary>
	///     Body of the query
	/// </summary>
	[DataMember(Name = "body")]
	public string Body { get; set; }
}
