namespace Morph.Server.Dto.V1.Journal.Filters
{
	/// <summary>
	/// Set of filters which could be used on an event collection.
	/// </summary>
	public sealed class FinishedWorkflowsFilterSetDto
	{
		/// <summary>
		/// Specific a space name to limit items to.
		/// </summary>
		public string SpaceName { get; set; }

		/// <summary>
		/// List of available event filters. If specified filter set will be resolved using the inclusion (or) principal.
		/// </summary>
		public DateRangeFilterDto[] Date { get; set; } = new DateRangeFilterDto[] { };

		/// <summary>
		/// Specifies a project path filter.
		/// </summary>
		public string[] ProjectPath { get; set; } = new string[] { };

		/// <summary>
		/// Specifies a set of user actions original source.
		/// </summary>
		public InitiatorFilterDto[] Initiator { get; set; }  = new InitiatorFilterDto[ ] { };

		/// <summary>
		/// Workflow computation result filter.
		/// </summary>
		public ComputationResultDto[] ComputationResult { get; set; } = new ComputationResultDto[ ] { };

		/// <summary>
		/// Additional filter options.
		/// </summary>
		public FinishedWorkflowsFilterOptionsDto[ ] Options { get; set; } = new FinishedWorkflowsFilterOptionsDto[ ] { };
	}
}
