using System;
using Morph.CSContracts;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// The fetch mode a message list was made with. For the last-hours mode the cut-off is taken when the
	/// list is made, so a message fetched later is still judged against the same time span.
	/// </summary>
	public sealed class GmFilterToken
	{
		public GmFilterToken(FetchEmailMode fetchMode, int lastMessages, int lastHours)
		{
			FetchMode = fetchMode;
			LastMessages = lastMessages;
			LastHours = lastHours;
			After = DateTimeOffset.UtcNow.AddHours(-1 * lastHours);
		}

		public FetchEmailMode FetchMode { get; }

		public int LastMessages { get; }

		public int LastHours { get; }

		private DateTimeOffset After { get; }

		/// <summary>
		/// Only the last-hours mode can be checked on one message (its internal date in Unix milliseconds);
		/// the message count and the date of the other modes are applied by the list query itself. A message
		/// without an internal date is not rejected.
		/// </summary>
		public bool MatchesMessage(GmMessage message)
		{
			if (FetchMode != FetchEmailMode.LastHours || message?.InternalDate == null)
				return true;

			return DateTimeOffset.FromUnixTimeMilliseconds(message.InternalDate.Value) >= After;
		}
	}
}
