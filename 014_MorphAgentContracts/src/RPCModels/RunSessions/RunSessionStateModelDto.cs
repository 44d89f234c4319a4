/*
 * Reports a run session's state as one of seven subtypes, decoded by their ProtoInclude tags. Five
 * of the states carry nothing and differ only by type. Success carries a payload describing what
 * was produced, and Failure carries a list of errors. The tags are not in declaration order. For
 * example, Aborted is 100 and Success is 106, so a new state needs an unused tag.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(Aborted))]
[ProtoInclude(101, typeof(Cancelling))]
[ProtoInclude(102, typeof(Canceled))]
[ProtoInclude(103, typeof(Failure))]
[ProtoInclude(104, typeof(NeverStarted))]
[ProtoInclude(105, typeof(Running))]
[ProtoInclude(106, typeof(Success))]
public abstract class RunSessionStateModelDto
{
    [ProtoContract]
    public sealed class NeverStarted : RunSessionStateModelDto
    {
    }

    [ProtoContract]
    public sealed class Running : RunSessionStateModelDto
    {
    }
        
    [ProtoContract]
    public sealed class Cancelling : RunSessionStateModelDto
    {
    }

    [ProtoContract]
    public sealed class Aborted : RunSessionStateModelDto
    {
    }

    [ProtoContract]
    public sealed class Canceled : RunSessionStateModelDto
    {
    }

    [ProtoContract]
    public sealed class Success : RunSessionStateModelDto
    {
        [ProtoMember(1)]
        public RunSessionStateSuccessPayloadDataDto Payload { get; set; } = null!;

        /// <summary>
        /// Lets a caller build the state from its payload in one step.
        /// </summary>
        public Success(RunSessionStateSuccessPayloadDataDto payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// Used by deserialization, which sets Payload afterwards.
        /// </summary>
        public Success()
        {
        }
    }

    [ProtoContract]
    public sealed class Failure : RunSessionStateModelDto
    {
        /// <summary>
        /// Starts as an empty list, so a failure received without errors still gives an empty list
        /// rather than null.
        /// </summary>
        [ProtoMember(1)]
        public List<MorphErrorDto> Errors { get; set; } = new();
    }
}
