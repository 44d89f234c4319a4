/*
 * Maps querybooks and their queries from business-logic types to V1 DTOs, and turns an update
 * request back into query entities. Most null inputs are absorbed: a missing querybook or query
 * becomes null, a missing list becomes empty, and a missing list result becomes an empty page with
 * a zero count.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    using System.Collections.Generic;
    using System.Linq;
    using Morph.Server.BusinessLogic.Querybooks;
    using Morph.Server.BusinessLogic.Services.Querybooks;
    using Morph.Server.Dto.V1.Querybooks;
    
    public static class QuerybookDtoBuilder
    {
        public static QuerybookDto ToDto(Querybook? entity)
        {
            if (entity == null) return null;
            // A querybook whose Queries is null gets an empty list. A null entry inside Queries
            // stays a null element, because ToQueryDto passes null through.
            return new QuerybookDto
            {
                Id = entity.Id,
                Name = entity.Name,
                ConnectorName = entity.ConnectorName,
                Type = MapType(entity.Type),
                Queries = (entity.Queries ?? Enumerable.Empty<QuerybookQuery>()).Select(ToQueryDto).ToList(),
                UpdatedUtc = entity.UpdatedUTC,
                LastEditedBy = entity.LastEditedBy
            };
        }

        /// <summary>
        /// A null result yields an empty Values list, TotalItemsCount 0 and HasMore false, so
        /// callers always receive a page object.
        /// </summary>
        public static QuerybookListDto ToListDto(QuerybookListResult? result)
        {
            return new QuerybookListDto
            {
                Values = (result?.Querybooks ?? Enumerable.Empty<Querybook>()).Select(ToListItemDto).ToList(),
                TotalItemsCount = result?.TotalCount ?? 0,
                HasMore = result?.HasMore ?? false
            };
        }

        /// <summary>
        /// Unlike ToDto, this has no null check, and it reports the stored QueryCount instead of
        /// reading a Queries list.
        /// </summary>
        public static QuerybookListItemDto ToListItemDto(Querybook entity)
        {
            return new QuerybookListItemDto
            {
                Id = entity.Id,
                Name = entity.Name,
                ConnectorName = entity.ConnectorName,
                Type = MapType(entity.Type),
                QueryCount = entity.QueryCount,
                UpdatedUtc = entity.UpdatedUTC,
                LastEditedBy = entity.LastEditedBy,
            };
        }

        public static QuerybookQueryDto ToQueryDto(QuerybookQuery query)
        {
            if (query == null) return null;
            return new QuerybookQueryDto
            {
                QueryId = query.QueryId,
                Name = query.Name,
                OrderIndex = query.OrderIndex,
                SqlText = query.SqlText,
                AutoRun = query.AutoRun,
                Prompt = query.Prompt,
                SelectedTable = query.SelectedTable,
            };
        }

        /// <summary>
        /// A null request or null Queries gives an empty list. A query without an id gets
        /// Guid.Empty, and OrderIndex is not assigned from the request.
        /// </summary>
        public static List<QuerybookQuery> ToQuerybookQueries(QuerybookUpdateQueriesRequestDto dto)
        {
            return (dto?.Queries ?? Enumerable.Empty<QuerybookQueryUpsertDto>()).Select(q => new QuerybookQuery
            {
                QueryId = q.QueryId ?? System.Guid.Empty,
                Name = q.Name,
                SqlText = q.SqlText,
                AutoRun = q.AutoRun,
                Prompt = q.Prompt,
                SelectedTable = q.SelectedTable
            }).ToList();
        }

        /// <summary>
        /// Every querybook type maps to Sql, including any value other than Sql through the discard
        /// arm, so this mapping never throws.
        /// </summary>
        private static QuerybookTypeDto MapType(QuerybookType type)
        {
            return type switch
            {
                QuerybookType.Sql => QuerybookTypeDto.Sql,
                _ => QuerybookTypeDto.Sql,
            };
        }
    }
}
