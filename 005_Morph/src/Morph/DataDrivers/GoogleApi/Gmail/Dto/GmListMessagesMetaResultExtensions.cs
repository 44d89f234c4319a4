using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// Reads the messages out of the pages of a users.messages.list request.
	/// </summary>
	public static class GmListMessagesMetaResultExtensions
	{
		/// <summary>
		/// The messages of all pages in page order; a missing page or a page without messages adds none.
		/// </summary>
		public static IEnumerable<GmMessage> CollectAllMessages(this IEnumerable<GmListMessagesMetaResult> pages)
		{
			return ( pages ?? Enumerable.Empty<GmListMessagesMetaResult>() )
				.SelectMany( page => page?.Messages ?? Enumerable.Empty<GmMessage>() );
		}
	}
}
