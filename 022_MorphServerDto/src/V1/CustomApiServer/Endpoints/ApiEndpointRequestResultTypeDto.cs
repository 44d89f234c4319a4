namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints;

public enum ApiEndpointRequestResultTypeDto
{
    Success,
    Error
}
