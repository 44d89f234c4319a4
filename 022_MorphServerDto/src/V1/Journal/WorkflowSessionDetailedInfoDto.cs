using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a detailed information about an execution of a given flow.
	/// </summary>
	public sealed class WorkflowSessionDetailedInfoDto : WorkflowSessionInfoDto
	{
		/// <summary>
		/// Information about the worker, including it's GUID.
		/// </summary>
		[JsonProperty("workerDetails")]
		public WorkerDetailsSectionDto WorkerDetails { get; set; }

		/// <summary>
		/// Complete collection of parameters relevant to the given flow run.
		/// </summary>
		[JsonProperty("workflowParameters")]
		public WorkflowParametersCollectionDto Parameters { get; set; }

		/// <summary>
		/// Complete collection of errors relevant to the given flow run.
		/// </summary>
		[JsonProperty("workflowErrors")]
		public WorkflowErrorsCollectionDto Errors { get; set; }

		/// <summary>
		/// Complete collection of warnings relevant to the given flow run.
		/// </summary>
		[JsonProperty("workflowWarnings")]
		public WorkflowWarningsCollectionDto Warnings { get; set; }

		/// <summary>
		/// Complete collection of statuses relevant to the given flow run.
		/// </summary>
		[JsonProperty("workflowStatuses")]
		public WorkflowStatusesCollectionDto Statuses { get; set; }
	}
}
