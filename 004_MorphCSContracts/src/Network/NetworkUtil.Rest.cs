namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Names the REST clients put on their requests: the session header, the request envelope
    /// elements and the path that probes an API version.
    /// </summary>
    public static partial class NetworkUtil
    {
        public static class Headers
        {
            /// <summary>
            /// The header that carries the session token returned by sign-in.
            /// </summary>
            public const string AuthToken = "X-Tableau-Auth";
        }

        public static class Xml
        {
            public const string Tsr = "tsRequest";
            public const string TsrCredentials = "credentials";
            public const string TsrSite = "site";
            public const string TsrProject = "project";
            public const string TsrDatasource = "datasource";
        }

        public static class Postfix
        {
            /// <summary>
            /// Appended to an API version ("2.0" + this) to reach the sign-in endpoint of that
            /// version; a 404 there means the version does not exist on the server.
            /// </summary>
            public const string CompatVersion = "/auth/signin";
        }
    }
}
