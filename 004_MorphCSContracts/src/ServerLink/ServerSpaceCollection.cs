using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// The spaces of a linked server; space names are compared without regard to case, as the server does.
    /// </summary>
    public class ServerSpaceCollection : List<ServerSpace>
    {
        public ServerSpaceCollection()
        {
        }

        public ServerSpaceCollection(IEnumerable<ServerSpace> spaces) : base(spaces)
        {
        }

        public IEnumerable<string> Names => this.Select(space => space.Name);

        public ServerSpace FindByName(string name)
        {
            return this.FirstOrDefault(space => string.Equals(space.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool ContainsName(string name)
        {
            return FindByName(name) != null;
        }
    }
}
