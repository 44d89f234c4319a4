namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// A space on a linked server as the desktop lists it: its name, whether it lets a user sign in with a password of
    /// its own (OAuth2 among its authentication providers) and the password given for it, and the outcome of the last
    /// lookup on the server (checked, with the error code and message the server returned).
    /// </summary>
    public class ServerSpace
    {
        public ServerSpace()
        {
        }

        public ServerSpace(string name, bool allowsPerSpacePassword)
        {
            Name = name;
            AllowsPerSpacePassword = allowsPerSpacePassword;
        }

        public string Name { get; set; } = string.Empty;

        public bool AllowsPerSpacePassword { get; set; }

        public bool UsePerSpacePassword { get; set; }

        public string Password { get; set; } = string.Empty;

        /// <summary>True once the server was asked about this space, whether it answered with the space or an error.</summary>
        public bool IsChecked { get; set; }

        public string ErrorCode { get; set; } = string.Empty;

        public string ErrorMessage { get; set; } = string.Empty;
    }
}
