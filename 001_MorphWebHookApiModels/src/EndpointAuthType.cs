/*
 * How an endpoint is authenticated: by header or by parameter.
 */
namespace Morph.WebHook.ApiModels
{
    public enum EndpointAuthType
    {
        None = 0,
        ByHeader = 1,
        ByParameter = 2,
    }
}
