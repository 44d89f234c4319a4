namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public enum HttpMethodUsageRuleDto
{
    MethodAllowed,
    Disabled,
    NotLicensed
}
