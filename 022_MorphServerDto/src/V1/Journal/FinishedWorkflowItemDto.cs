using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a single finished workflow entry.
	/// </summary>
	public sealed class FinishedWorkflowItemDto : GenericEventItemDto
	{
		/// <summary>
		/// Contains basic information about the given workflow and it's result.
		/// </summary>
		[JsonProperty("workflowSessionInfo")]
		public WorkflowSessionInfoDto WorkflowSessionInfo { get; set; }
	}
}
