/*
 * Protobuf union for the payload of a run session event. The abstract base maps five nested
 * subtypes to tags 100 to 104, and the tag read from the wire decides which class is built.
 * Started carries the file, module, altered parameters, warnings and the session Guid. Finished
 * carries the final state, StartFailed carries a reason, ActionCompleted carries warnings, and
 * StatusTextChanged carries a line of text.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(Started))]
[ProtoInclude(101, typeof(StatusTextChanged))]
[ProtoInclude(102, typeof(Finished))]
[ProtoInclude(103, typeof(ActionCompleted))]
[ProtoInclude(104, typeof(StartFailed))]
public abstract class RunSessionEventDataDto
{
    protected RunSessionEventDataDto() { }

    [ProtoContract]
    public class ActionCompleted : RunSessionEventDataDto
    {
        /// <summary>
        /// The list initializers here and in Started keep the lists non-null when no items arrive.
        /// </summary>
        [ProtoMember(1)]
        public List<MorphWarningDto> Warnings { get; set; } = new();
    }

    [ProtoContract]
    public class StartFailed : RunSessionEventDataDto
    {
        [ProtoMember(1)]
        public StartFailedReasonDto Reason { get; set; }
    }

    [ProtoContract]
    public sealed class Finished : RunSessionEventDataDto
    {
        [ProtoMember(1)]
        public RunSessionStateModelDto RunSessionState { get; set; }
    }

    [ProtoContract]
    public sealed class StatusTextChanged : RunSessionEventDataDto
    {
        [ProtoMember(1)]
        public string StatusText { get; set; }
    }

    [ProtoContract]
    public sealed class Started : RunSessionEventDataDto
    {
        [ProtoMember(1)]
        public string FilePath { get; set; }
        
        [ProtoMember(2)]
        public string ModuleDisplayName { get; set; }
        
        [ProtoMember(3)]
        public List<AssignedParameterDto> AlteredParameters { get; set; } = new();
        
        [ProtoMember(4)]
        public List<MorphWarningDto> Warnings { get; set; } = new();
        
        /// <summary>
        /// Nullable, so a missing last-write time stays null instead of becoming DateTime's minimum
        /// value.
        /// </summary>
        [ProtoMember(5)]
        public DateTime? FileLastWriteTimeUtc { get; set; }
        
        [ProtoMember(6)]
        public Guid RunSessionId { get; set; }
    }
}
