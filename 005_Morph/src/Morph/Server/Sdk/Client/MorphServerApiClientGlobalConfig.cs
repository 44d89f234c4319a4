namespace Morph.Server.Sdk.Client
{
    /// <summary>Who the process's clients say they are to the server (the X-Client-Id and X-Client-Sdk headers).</summary>
    public static class MorphServerApiClientGlobalConfig
    {
        public static string ClientId { get; set; } = string.Empty;

        public static string ClientType { get; set; } = string.Empty;

        /// <summary>"&lt;name&gt;/&lt;version&gt;", as the server reads it (ClientInfoHelper); the version is this library's own.</summary>
        public static string SDKVersion { get; } = "Morph.Server.Sdk/" + AssemblyVersionInformation.AssemblyVersion;
    }
}
