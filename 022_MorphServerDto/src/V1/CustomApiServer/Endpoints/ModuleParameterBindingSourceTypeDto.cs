namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints;

public enum ModuleParameterBindingSourceTypeDto
{
    Undefined,
    UrlSegment,
    UrlPathSegmentParameter,
    UrlQueryParameter,
    RequestHeader,
    RequestBody,
    RequestIp,
    RequestUrl,
    RequestHttpMethod,
    CustomValue,
    CredentialIdentity
}
