/*
 * Models each execution state as a nested subclass of one abstract base whose Type returns a fixed
 * camel-case tag such as running or cancellationRequested. Draft, Pending, Starting, Running,
 * Stopping and CancellationRequested carry no data; Success and Canceled fix a journal entry id
 * and finish time through their constructors; Failed adds an error list and lets both id and time
 * be missing. WebTaskExecutionStateDto writes the tag beside the serialized subclass.
 */
using Morph.Server.Dto.V1.Computations;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;

/// <summary>
/// Base class for execution state data types.
/// </summary>
public abstract class WebTaskExecutionStateDataDto
{
    /// <summary>
    /// Kept out of the JSON because WebTaskExecutionStateDto already writes the tag as type beside
    /// data; a Draft therefore serializes as {}.
    /// </summary>
    [JsonIgnore]
    public abstract string Type { get; }

    public sealed class Draft : WebTaskExecutionStateDataDto
    {
        public override string Type => "draft";
    }

    public sealed class Pending : WebTaskExecutionStateDataDto
    {
        public override string Type => "pending";
    }

    public sealed class Starting : WebTaskExecutionStateDataDto
    {
        public override string Type => "starting";
    }

    public sealed class Running : WebTaskExecutionStateDataDto
    {
        public override string Type => "running";
    }

    public sealed class Stopping : WebTaskExecutionStateDataDto
    {
        public override string Type => "stopping";
    }

    public sealed class Success : WebTaskExecutionStateDataDto
    {
        [JsonProperty("journalEntryId")]
        public string JournalEntryId { get; }

        [JsonProperty("finishTimestamp")]
        public DateTime FinishTimestamp { get; }

        public override string Type => "success";

        /// <summary>
        /// Both values are get-only and set once here, so an instance cannot change afterwards.
        /// </summary>
        public Success(string journalEntryId, DateTime finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            FinishTimestamp = finishTimestamp;
        }
    }

    public sealed class CancellationRequested : WebTaskExecutionStateDataDto
    {
        public override string Type => "cancellationRequested";
    }

    public sealed class Canceled : WebTaskExecutionStateDataDto
    {
        [JsonProperty("journalEntryId")]
        public string JournalEntryId { get; }

        public override string Type => "canceled";

        [JsonProperty("finishTimestamp")]
        public DateTime FinishTimestamp { get; }

        public Canceled(string journalEntryId, DateTime finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            FinishTimestamp = finishTimestamp;
        }
    }

    public sealed class Failed : WebTaskExecutionStateDataDto
    {
        [JsonProperty("journalEntryId")]
        public string? JournalEntryId { get; }

        public override string Type => "failed";

        [JsonProperty("errors")]
        public List<WorkflowResultErrorInfoDto> Errors { get; set; }

        [JsonProperty("finishTimestamp")]
        public DateTime? FinishTimestamp { get; }

        public Failed(string? journalEntryId, List<WorkflowResultErrorInfoDto> errors, DateTime? finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            // A null errors list throws ArgumentNullException, so a new Failed always starts with
            // a list, possibly empty.
            Errors = errors ?? throw new ArgumentNullException("errors");
            FinishTimestamp = finishTimestamp;
        }
    }
}
