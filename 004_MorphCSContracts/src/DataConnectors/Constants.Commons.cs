namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// Values the Microsoft connectors (Jira, Dataverse) share for their saved settings and documentation.
        /// </summary>
        public static class CommonsConstants
        {
            /// <summary>
            /// The round-trip form, which the reader (DateTime.TryParse) takes back in any culture.
            /// </summary>
            public const string DefaultDateFormat = "o";

            public static class CommonsArguments
            {
                /// <summary>
                /// Added after the client ID in the documentation when the connector's own default app is in use.
                /// </summary>
                public const string DefaultAppSuffix = " (default app)";
            }
        }
    }
}
