namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public enum ProxyHeadersHandlingDto
{
    Off,
    Auto
}
