using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Helper
{
	/// <summary>
	/// Defaults give the newest 50 entries going backward with no filter; derived builders combine
	/// these fields into a query.
	/// </summary>
	public abstract class JournalQueryBuilder : IJournalQueryBuilder
	{
		protected ushort _itemsCount = 50;
		protected ulong _parsedContinuationToken = 0;
		protected string _continuationToken = "";
		protected NavigationDirectionDto _directionDto = NavigationDirectionDto.Backward;
		protected IJournallerEventsFilter _customerFilter = null;

		/// <summary>
		/// An unparsable token decodes to 0 and so restarts paging from the newest entries, while
		/// the raw string is kept as given.
		/// </summary>
		public IJournalQueryBuilder WithContinuationToken(string token)
		{
			_parsedContinuationToken = NavigationContinuationTokenHelper.DecodeContinuationToken(token);
			_continuationToken = token;
			return this;
		}

		public IJournalQueryBuilder WithDirection(NavigationDirectionDto directionDto)
		{
			_directionDto = directionDto;
			return this;
		}

		public IJournalQueryBuilder WithMaxItems(ushort maxItems)
		{
			_itemsCount = maxItems;
			return this;
		}

		/// <summary>
		/// With items at 50 the query asks for 51, so the extra row signals that another page
		/// exists.
		/// </summary>
		protected static JournalPaging parsePaging(ulong parsedContinuationToken, NavigationDirectionDto dir, ushort items)
		{
			//Since we use operators "greaterthan" and "less than" operators in select statement to continue paging -
			//  we need to request the paging_size+1 amount of items - so we could understand if a next page is available or not for
			//navigation
			if (items < ushort.MaxValue)
				items++;

			// A token of zero, whether absent or unparsable, starts from the newest entries with
			// no continuation bound.
			if (parsedContinuationToken == 0)
			{
				return new JournalPaging(JournalSortOrder.Descending, items, null);
			}

			// Backward pages fetch ids below the token, newest first; forward pages fetch ids
			// above it, oldest first.
			if (dir == NavigationDirectionDto.Backward)
			{
				//going back
				return new JournalPaging(JournalSortOrder.Descending, items, FSharpOption<JournalContinuationToken>.Some(JournalContinuationToken.NewLT(parsedContinuationToken)));
			}

			//going forward
			return new JournalPaging(JournalSortOrder.Ascending, items, FSharpOption<JournalContinuationToken>.Some(JournalContinuationToken.NewGT(parsedContinuationToken)));
		}
	}
}
