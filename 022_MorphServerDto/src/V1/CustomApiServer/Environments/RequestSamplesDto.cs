namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public enum RequestSamplesDto
{
    None,
    OnlyFailed,
    Both
}
