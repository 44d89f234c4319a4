namespace Morph.DataDrivers.Tableau.RestApi.Json
{
    /// <summary>
    /// Messages for a sign-in reply that lacks one of the values AuthData needs.
    /// </summary>
    public static class ServerTableauApiRequestWriter
    {
        public const string AuthTokenCAnnotBeEmpty = "The authentication token cannot be empty.";
        public const string SiteIdCAnnotBeEmpty = "The site id cannot be empty.";
        public const string UserIdCAnnotBeEmpty_ = "The user id cannot be empty.";
    }
}
