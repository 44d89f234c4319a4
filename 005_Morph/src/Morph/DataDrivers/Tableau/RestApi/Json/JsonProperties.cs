namespace Morph.DataDrivers.Tableau.RestApi.Json
{
    /// <summary>
    /// Element and attribute names of the server's sign-in reply
    /// (credentials with a token, holding a site and a user, each with an id).
    /// </summary>
    public static class JsonProperties
    {
        public const string Credentials = "credentials";
        public const string Token = "token";
        public const string Site = "site";
        public const string User = "user";
        public const string Id = "id";
    }
}
