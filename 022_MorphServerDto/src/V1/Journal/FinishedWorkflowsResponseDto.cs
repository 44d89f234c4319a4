using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// A base class for CtP based content responses.
    /// </summary>
    public abstract class BaseContinuationResponseDto
	{
        /// <summary>
        /// Contains previous page continuation token.
        /// </summary>
        [JsonProperty("prevPageToken")]
        public string PreviousPageContinuationToken { get; set; }

        /// <summary>
        /// Contains next page continuation token.
        /// </summary>
        [JsonProperty("nextPageToken")]
        public string NextPageContinuationToken { get; set; }
    }

    /// <summary>
    /// Represents the paginated response with <see cref="FinishedWorkflowItemDto"/>.
    /// </summary>
    public class FinishedWorkflowsResponseDto : BaseContinuationResponseDto
	{
        /// <summary>
        /// Contains collection of <see cref="FinishedWorkflowItemDto"/> entries.
        /// </summary>
        [JsonProperty("values")]
        public FinishedWorkflowItemDto[] Values { get; set; } = new FinishedWorkflowItemDto[0];
    }

    /// <summary>
    /// Represents the paginated response with <see cref="JournalUserActionItemDto"/>.
    /// </summary>
    public class JournalUserActionsResponseDto : BaseContinuationResponseDto
	{
        /// <summary>
        /// Contains collection of <see cref="JournalUserActionItemDto"/> entries.
        /// </summary>
        [JsonProperty("values")]
        public JournalUserActionItemDto[] Values { get; set; } = new JournalUserActionItemDto[0];
    }
}
