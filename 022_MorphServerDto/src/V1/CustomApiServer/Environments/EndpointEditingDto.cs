namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public enum EndpointEditingDto
{
    Enabled,
    Disabled
}
