/*
 * Builds the DTO that lists the allowed HTTP methods and the usage rule for each. Only the
 * collection's visible items are taken, and each rule is converted through the generic enum
 * mapper.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.Dto.V1.CustomApiServer.Environments;
// ReSharper disable InconsistentNaming

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class HttpMethodAllowanceCollectionDtoBuilder
{
    public static HttpMethodAllowanceCollectionDto ToDto(HttpMethodAllowanceCollection collection)
    {
        if (collection == null)
        {
            throw new ArgumentNullException(nameof(collection));
        }

        // Items not returned by GetVisibleItems never reach the DTO, so the result can hold fewer
        // entries than the collection.
        return new HttpMethodAllowanceCollectionDto(
            collection.GetVisibleItems()
                .Select(ToItemDto)
                .ToArray());
    }

    private static HttpMethodAllowanceDto ToItemDto(HttpMethodAllowance httpMethodAllowance)
    {
        return new HttpMethodAllowanceDto(httpMethodAllowance.HttpMethod, ToEnumDto(httpMethodAllowance.UsageRule));
    }

    private static HttpMethodUsageRuleDto ToEnumDto(HttpMethodUsageRule httpMethodUsageRule)
    {
        return GenericEnumDtoMapper<HttpMethodUsageRuleDto, HttpMethodUsageRule>.Convert(httpMethodUsageRule);
    }
}
