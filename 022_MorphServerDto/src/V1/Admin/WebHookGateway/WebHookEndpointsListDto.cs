/*
 * Endpoint list with the tenant quota; Values defaults to an empty array, never null.
 */
namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public sealed class WebHookEndpointsListDto
{
    public WebHookEndpointItemDto[] Values { get; set; } = new WebHookEndpointItemDto[0];

    public TenantQuotaDto TenantQuota { get; set; }
}
