/*
 * Maps the sort-order DTO enum to the model enum; any value other than Ascending or Descending
 * throws NotSupportedException.
 */
using Morph.CSContracts;
using Morph.Server.Dto.V1;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class SortOrderDtoBuilder
{
	public static SortOrder ToModel(SortOrderDto dto)
	{
		return dto switch
		{
			SortOrderDto.Ascending => SortOrder.Ascending, 
			SortOrderDto.Descending => SortOrder.Descending, 
			_ => throw new global::System.NotSupportedException(), 
		};
	}
}
