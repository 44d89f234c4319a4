namespace Morph.Server.Dto.V1.Journal.Filters
{
	/// <summary>
	/// Set of filters which could be used on an event collection.
	/// </summary>
	public sealed class UserActionsFilterSetDto
	{
		/// <summary>
		/// Specific a space name to limit items to.
		/// </summary>
		public string SpaceName { get; set; }

		/// <summary>
		/// List of available event filters.
		/// </summary>
		public DateRangeFilterDto[] Date { get; set; } = new DateRangeFilterDto[] { };

		/// <summary>
		/// Particular user action filter by event name.
		/// </summary>
		public UserActionFilterDto[] Action { get; set; } = new UserActionFilterDto[] { };

		/// <summary>
		/// Specifies a set of user actions original source.
		/// </summary>
		public InitiatorFilterDto[] Initiator { get; set; }  = new InitiatorFilterDto[ ] { };
	}
}
