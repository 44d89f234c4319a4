namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public enum WebHookEndpointTypeDto
{
    Regular,
    Trigger
}
