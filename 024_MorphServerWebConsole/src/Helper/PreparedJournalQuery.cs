/*
 * Bundles an event filter, paging settings, the raw continuation token and a navigation direction
 * into one read-only query object.
 */
using System;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Helper
{
	public sealed class PreparedJournalQuery
	{
		public IJournallerEventsFilter Filter { get; }
		public JournalPaging Paging { get; }
		public string ContinuationToken { get; }
		public NavigationDirectionDto Direction { get; }

		public PreparedJournalQuery(IJournallerEventsFilter filter, JournalPaging paging, string continuationToken, NavigationDirectionDto directionDto)
		{
			Filter = filter;
			// Paging is the only argument checked; the filter and the token may be null, but a
			// null paging throws at once.
			Paging = paging ?? throw new ArgumentNullException(nameof(paging));
			ContinuationToken = continuationToken;
			Direction = directionDto;
		}
	}
}
