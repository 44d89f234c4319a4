namespace Morph.ServerLink
{
    /// <summary>
    /// The texts of the server link's indicator (ServerLinkIndicator) and dialog (ServerLinkDialog); the callers pass
    /// them through Localizer.Localize or show them as they stand.
    /// </summary>
    internal static class TextIds
    {
        public const string Connecting = "Connecting...";

        public const string FailedToConnect = "Failed to connect";

        public const string NotConfigured = "Server link not configured";

        public const string ConfigureServerLink = "Configure the server link to work with a server";

        /// <summary>A format: {0} is the selected space.</summary>
        public const string ConnectedAsX = "Connected to space {0}";

        /// <summary>A format for a space the user has no access to: {0} is the selected space.</summary>
        public const string Host = "Connected; no access to space {0}";

        public const string ConfirmDeleteServerLink = "Do you want to delete this server link?";

        public const string ServerLinkHasChanged = "The server link has changed. Do you want to save the changes?";

        public const string ServerLinkAlreadyExistsUpdateIt = "A server link to this server already exists. Do you want to update it?";
    }
}
