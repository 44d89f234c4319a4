namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// A space on a linked server as the desktop lists it: its name, whether it lets a user sign in with a password of
    /// its own (OAuth2 among its authentication providers) and the password given for it, and the outcome of the last
    /// lookup on the server (checked, with the error code and message the server returned). Where the spaces of
    /// several links are listed together (the launcher's space pickers), each carries the host and port of its link.
    /// </summary>
    public class ServerSpace
    {
        /// <summary>
        /// The space every server has (the server's default space, SpacesManager.DefaultSpaceName), which a link
        /// selects when the space it had is no longer among its spaces.
        /// </summary>
        public const string Root = "Default";

        public ServerSpace()
        {
        }

        public ServerSpace(string name, bool allowsPerSpacePassword)
        {
            Name = name;
            AllowsPerSpacePassword = allowsPerSpacePassword;
        }

        /// <summary>
        /// A space named on the link of a host and port (host:port, as ServerLink.HostAndPort gives it), such as the
        /// launcher configuration keeps its own space.
        /// </summary>
        public ServerSpace(string name, string serverHostAndPort)
        {
            Name = name;
            ServerHostAndPort = serverHostAndPort;
        }

        public string Name { get; set; } = string.Empty;

        /// <summary>The host and port of the link the space is listed under (host:port); empty when not listed so.</summary>
        public string ServerHostAndPort { get; set; } = string.Empty;

        public bool AllowsPerSpacePassword { get; set; }

        public bool UsePerSpacePassword { get; set; }

        public string Password { get; set; } = string.Empty;

        /// <summary>True once the server was asked about this space, whether it answered with the space or an error.</summary>
        public bool IsChecked { get; set; }

        public string ErrorCode { get; set; } = string.Empty;

        public string ErrorMessage { get; set; } = string.Empty;

        /// <summary>The last lookup returned no error (read once the space is checked).</summary>
        public bool IsValid => string.IsNullOrEmpty(ErrorCode) && string.IsNullOrEmpty(ErrorMessage);

        public ServerSpace Clone() => (ServerSpace)MemberwiseClone();
    }
}
