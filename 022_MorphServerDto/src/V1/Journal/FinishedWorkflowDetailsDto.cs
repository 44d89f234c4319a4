using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a detailed information about the given workflow execution.
	/// </summary>
	public sealed class FinishedWorkflowDetailsDto : GenericEventItemDto
	{
		/// <summary>
		/// Contains basic information about the given workflow and it's result.
		/// </summary>
		[JsonProperty("workflowSessionDetailedInfo")]
		public WorkflowSessionDetailedInfoDto WorkflowSessionDetailedInfo { get; set; }
	}
}
