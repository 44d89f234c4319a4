/*
 * Protobuf union of trigger run outcomes under tags 100 to 102: no changes, changes with raw
 * notification messages, or a failure with an exception.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
[ProtoInclude(100, typeof(NoChangesDetected))]
[ProtoInclude(101, typeof(ChangesDetected))]
[ProtoInclude(102, typeof(ExecutionFailed))]
public abstract class TriggerExecutionResultDto
{
    protected TriggerExecutionResultDto() { }

    [ProtoContract]
    public sealed class NoChangesDetected : TriggerExecutionResultDto
    {
        public NoChangesDetected() { }
    }

    [ProtoContract]
    public sealed class ChangesDetected : TriggerExecutionResultDto
    {
        /// <summary>
        /// Initialized to an empty array, so a ChangesDetected with no messages reads as empty
        /// rather than null.
        /// </summary>
        [ProtoMember(1)]
        public string[] NotificationMessageRaw { get; set; } = Array.Empty<string>();
    }

    [ProtoContract]
    public sealed class ExecutionFailed : TriggerExecutionResultDto
    {
        [ProtoMember(1)]
        public ExceptionDto Exception { get; set; }
    }
}
