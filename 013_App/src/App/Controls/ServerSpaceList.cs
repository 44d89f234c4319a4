/*
 * A multi-select, filterable drop-down of server spaces, grouped by server, whose headers and item
 * and group properties come from resource keys.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.ServerLink;

namespace App.Controls
{
	internal sealed class ServerSpaceList : FilterableDropDown<ServerSpace>
	{
		private readonly ServerSpaceComparer comparer = new ServerSpaceComparer { CompareServerHostAndPort = true };

		public ServerSpaceList()
		{
			SetItemHeader(ResourceStrings.Get(-1182760389));
			SetItemProperty(ResourceStrings.Get(-1182743528));
			SetGroupHeader(ResourceStrings.Get(-1182760441));
			SetGroupProperty(ResourceStrings.Get(-1182734815));
			SetHeaderText(ResourceStrings.Get(-1182760421));
			SetIsMultiSelect(true);
		}

		public void LoadServers(ServerLinkCollection serverLinks, string hostAndPort, string spaceName)
		{
			var spaces = new List<ServerSpace>();
			foreach (var serverLink in serverLinks)
			{
				foreach (var space in serverLink.Spaces)
				{
					// Each space object taken from the link is stamped with its server's host and
					// port in place, so the sort and the host-and-port comparer can tell apart
					// equally named spaces on different servers.
					space.ServerHostAndPort = serverLink.HostAndPort;
					spaces.Add(space);
				}
			}
			spaces = spaces.OrderBy(space => space.ServerHostAndPort).ThenBy(space => space.Name).ToList();

			ServerSpace selected = null;
			// A preselection is made only when both the host and port and the space name are
			// non-empty. It is a new object, which the comparer matches against the list by name
			// and by host and port.
			if (!string.IsNullOrEmpty(hostAndPort) && !string.IsNullOrEmpty(spaceName))
			{
				selected = new ServerSpace(spaceName, hostAndPort);
			}
			SetItems(spaces, selected, comparer, false, 0);
		}
	}
}
