namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Names the custom API server shares with the web host that routes its traffic.
    /// </summary>
    public static class ApiServerConstants
    {
        /// <summary>
        /// The route value holding the environment URL prefix of a request (the base URL path of a
        /// space's API environment), as the traffic entry points read it.
        /// </summary>
        public const string CustomUrlPrefixKey = "environment-url-prefix";
    }
}
