namespace Morph.Server.Dto.V1.Journal.Filters
{
	/// <summary>
	/// Event name filter definition.
	/// </summary>
	public sealed class UserActionFilterDto
	{
		/// <summary>
		/// Event name to filter by.
		/// </summary>
		public string EventName { get; set; }
	}
}
