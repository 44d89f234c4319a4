/*
 * Short form of a board with id, display name and code, and no sections.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class BoardListItemDto
{
	[DataMember(Name = "id")]
	public Guid Id { get; set; }

	[DataMember(Name = "displayName")]
	public string DisplayName { get; set; }

	[DataMember(Name = "code")]
	public string Code { get; set; }
}
