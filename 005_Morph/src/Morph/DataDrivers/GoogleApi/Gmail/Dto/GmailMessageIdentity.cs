namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// A message found by GmailDriver.ListMessages (its ID and list metadata) with the filter it was listed
	/// under, so that a later fetch can drop a message the filter no longer matches.
	/// </summary>
	public sealed class GmailMessageIdentity
	{
		public GmailMessageIdentity(GmMessage message, GmFilterToken filter)
		{
			Message = message;
			Filter = filter;
		}

		public GmMessage Message { get; }

		public GmFilterToken Filter { get; }
	}
}
