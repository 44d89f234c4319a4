namespace Morph.Server.Sdk.Client
{
    /// <summary>Who the process's clients say they are to the server (the X-Client-Id and X-Client-Sdk headers).</summary>
    public static class MorphServerApiClientGlobalConfig
    {
        public static string ClientId { get; set; } = string.Empty;

        public static string ClientType { get; set; } = string.Empty;

        public static string SDKVersion { get; } = "1.0";
    }
}
