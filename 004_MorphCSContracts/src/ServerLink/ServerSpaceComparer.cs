using System;
using System.Collections.Generic;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// Tells whether two entries name the same space: by name, without regard to case, as the server matches space
    /// names; with CompareServerHostAndPort also by the host and port of their links, so that spaces of one name on
    /// two servers stay apart (the launcher's space pickers, which list the spaces of every link). The space editors
    /// compare the list they were given with the edited one through it.
    /// </summary>
    public class ServerSpaceComparer : IEqualityComparer<ServerSpace>
    {
        public bool CompareServerHostAndPort { get; set; }

        public bool Equals(ServerSpace x, ServerSpace y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;

            return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase)
                && (!CompareServerHostAndPort || string.Equals(x.ServerHostAndPort, y.ServerHostAndPort, StringComparison.OrdinalIgnoreCase));
        }

        public int GetHashCode(ServerSpace obj)
        {
            int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name ?? string.Empty);
            return CompareServerHostAndPort
                ? HashCode.Combine(hash, StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ServerHostAndPort ?? string.Empty))
                : hash;
        }
    }
}
