/*
 * Combo box that lists every space of every server link in two columns, the space name and its
 * server's host and port, and uses the server column as the filter.
 */
using Morph.Controls;
using Morph.CSContracts.ServerLink;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Launcher
{
    class ServerSpaceComboBox : TwoColumnComboBox<ServerSpace>
    {
        private ServerSpaceComparer _comparer = new ServerSpaceComparer() { CompareServerHostAndPort = true };

        public ServerSpaceComboBox()
            : base()
        {
            ValueColumnName = "Space";
            ValuePropertyName = "Name";
            FilterColumnName = "Host and port";
            FilterPropertyName = "ServerHostAndPort";
            FilterTitle = "Server";
            ShowColumnHeaders = true;
        }

        public void Initialize(ServerLinkCollection serverLinks, string selectedHostAndPort, string selectedSpaceName)
        {
            List<ServerSpace> spaces = new List<ServerSpace>();
            foreach (ServerLink link in serverLinks)
                foreach (ServerSpace space in link.Spaces)
                {
                    // Writes the link's host and port onto the space object itself, so the server
                    // column and the comparer can tell apart same-named spaces on different
                    // servers.
                    space.ServerHostAndPort = link.HostAndPort;
                    spaces.Add(space);
                }
            // Sorting by host and port first, then by name, keeps each server's spaces together.
            spaces = spaces.OrderBy(obj => obj.ServerHostAndPort).ThenBy(obj => obj.Name).ToList();

            ServerSpace selectedSpace = null;
            // A selection is built only when both strings are non-empty; it is a new object,
            // matched against the list through _comparer, which also compares host and port.
            if (!string.IsNullOrEmpty(selectedHostAndPort) && !string.IsNullOrEmpty(selectedSpaceName))
                selectedSpace = new ServerSpace(selectedSpaceName, selectedHostAndPort);

            Initialize(spaces, selectedSpace, _comparer, false, 0);
        }
    }
}
