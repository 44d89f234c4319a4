/*
 * Webhook gateway configuration: the gateway URL, tenant id and the chosen key pair's hash and id.
 */
namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public class WebHookGatewayConfigurationDto
{
    public string GatewayUrl { get; set; }

    public string TenantId { get; set; }

    public string ChosenPublicKeyPairHash { get; set; }

    public string ChosenKeyPairId { get; set; }
}
