using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.ServerLink;

namespace App.Controls
{
	internal sealed class ServerSpaceList : LookupControl<ServerSpace>
	{
		private readonly ServerSpaceComparer comparer = new ServerSpaceComparer { CompareServerHostAndPort = true };

		public ServerSpaceList()
		{
			SetValueHeader(ResourceStrings.Get(-1182760389));
			SetFallbackValuePath(ResourceStrings.Get(-1182743528));
			SetLabelHeader(ResourceStrings.Get(-1182760441));
			SetLabelBindingPath(ResourceStrings.Get(-1182734815));
			SetSummaryText(ResourceStrings.Get(-1182760421));
			SetGridFlag(true);
		}

		/// <summary>
		/// Flattens spaces from all links, tags each with its link's host and port, and sorts by
		/// host then name.
		/// </summary>
		public void LoadServers(ServerLinkCollection serverLinks, string hostAndPort, string spaceName)
		{
			var spaces = new List<ServerSpace>();
			foreach (var serverLink in serverLinks)
			{
				foreach (var space in serverLink.Spaces)
				{
					// Mutates the shared space objects, so the host stays set on them after this
					// call.
					space.ServerHostAndPort = serverLink.HostAndPort;
					spaces.Add(space);
				}
			}
			spaces = spaces.OrderBy(space => space.ServerHostAndPort).ThenBy(space => space.Name).ToList();

			ServerSpace selected = null;
			// A preselection is made only when both host and space name are given; otherwise
			// nothing is selected.
			if (!string.IsNullOrEmpty(hostAndPort) && !string.IsNullOrEmpty(spaceName))
			{
				selected = new ServerSpace(spaceName, hostAndPort);
			}
			// The comparer also checks host and port, so spaces with the same name on different
			// servers stay distinct.
			LoadItems(spaces, selected, comparer, false, 0);
		}
	}
}
