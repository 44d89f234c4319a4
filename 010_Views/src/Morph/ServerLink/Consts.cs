namespace Morph.ServerLink;

/// <summary>
/// Constants of the server link editors.
/// </summary>
internal static class Consts
{
    /// <summary>
    /// The patterns the server link control checks its host name with.
    /// </summary>
    internal static class RegEx
    {
        /// <summary>
        /// Finds a host name in a pasted text (a server address with its scheme, port and path, or a message
        /// around it); the host name is the group "host".
        /// </summary>
        public const string MatchHostname =
            @"(?:[A-Za-z][A-Za-z0-9+.-]*://)?(?<host>[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*)(?::[0-9]{1,5})?";

        /// <summary>
        /// A valid host name (or IPv4 address): dot-separated labels of letters, digits and inner hyphens, at
        /// most 63 characters each and 253 in all.
        /// </summary>
        public const string HostnameValidation =
            @"^(?=.{1,253}$)[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$";
    }
}
