/*
 * Data contract for a list of board summaries with two extra members, TotalItemsCount and HasMore.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class BoardListDto
{
	/// <summary>
	/// Empty array rather than null when built in code.
	/// </summary>
	[DataMember(Name = "items")]
	public BoardListItemDto[] Items { get; set; } = Array.Empty<BoardListItemDto>();

	/// <summary>
	/// Set independently of Items and not computed from the array length.
	/// </summary>
	[DataMember(Name = "totalItemsCount")]
	public int TotalItemsCount { get; set; }

	[DataMember(Name = "hasMore")]
	public bool HasMore { get; set; }
}
