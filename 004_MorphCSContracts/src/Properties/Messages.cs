namespace Morph.Contracts.Resources
{
    /// <summary>
    /// Message texts; each name spells its text.
    /// </summary>
    public static class Messages
    {
        public static string DownloadFilePath_Is_Required => "Download file path is required";
    }
}
