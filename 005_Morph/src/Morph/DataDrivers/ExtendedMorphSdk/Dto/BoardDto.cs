/*
 * Data contract for one board: its id, display name, code and sections, each serialized under its
 * DataMember name.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class BoardDto
{
	[DataMember(Name = "id")]
	public Guid Id { get; set; }

	[DataMember(Name = "displayName")]
	public string DisplayName { get; set; }

	/// <summary>
	/// Starts as an empty list when the board is built in code.
	/// </summary>
	[DataMember(Name = "sections")]
	public List<BoardSectionDto> Sections { get; set; } = new List<BoardSectionDto>();

	[DataMember(Name = "code")]
	public string Code { get; set; }
}
