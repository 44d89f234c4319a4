/*
 * Translates a V1 querybook sort field one-to-one into the business-logic sort field. A value
 * outside the four known fields throws NotSupportedException, and the message includes that value.
 */
using Morph.Server.BusinessLogic.Querybooks;
using Morph.Server.Dto.V1.Querybooks;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class QuerybookSortFieldDtoBuilder
{
    public static QuerybookSortField ToModel(QuerybookSortFieldDto dto)
    {
        return dto switch
        {
            QuerybookSortFieldDto.Name => QuerybookSortField.Name,
            QuerybookSortFieldDto.ConnectorName => QuerybookSortField.ConnectorName,
            QuerybookSortFieldDto.QueryCount => QuerybookSortField.QueryCount,
            QuerybookSortFieldDto.UpdatedUtc => QuerybookSortField.UpdatedUtc,
            _ => throw new System.NotSupportedException($"Unsupported querybook sort field: {dto}")
        };
    }
}
