namespace Morph.DataDrivers
{
    /// <summary>
    /// The HTTP header names and schemes that drivers use when they add their own authorization to a
    /// request (for example a bearer token on each SharePoint client request).
    /// </summary>
    public static class RestDataConnection
    {
        public const string AuthorizationHeaderKey = "Authorization";
        public const string BearerTokenKey = "Bearer";
    }
}
