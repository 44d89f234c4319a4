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

        /// <summary>The position of the space of that name (as Names lists it), or -1.</summary>
        public int IndexOfName(string name)
        {
            return FindIndex(space => string.Equals(space.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A copy with a copy of each space, for the space editors: edits to it leave this collection as it is.
        /// </summary>
        public ServerSpaceCollection Clone()
        {
            return new ServerSpaceCollection(this.Select(space => space.Clone()));
        }
    }
}
