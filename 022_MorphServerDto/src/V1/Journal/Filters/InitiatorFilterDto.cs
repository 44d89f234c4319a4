namespace Morph.Server.Dto.V1.Journal.Filters
{
	/// <summary>
	/// Schedules, tasks.
	/// </summary>
	public sealed class InitiatorFilterDto
	{
		/// <summary>
		/// Type of the initiator.
		/// </summary>
		public InitiatorFilterEntityTypeDto InitiatorType { get; set; }

		/// <summary>
		/// Initiator Account name.
		/// </summary>
		public string Account { get; set; }
	}
}
