/*
 * Protobuf envelope for one run session event: the ComputationId it belongs to, a timestamp and a
 * RunSessionEventDataDto payload. The same file defines the expected-result union, whose base
 * class is concrete and lists three subtypes under tags 100 to 102.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class RunSessionEventDto
{
    [ProtoMember(1)]
    public string ComputationId { get; set; }
    
    [ProtoMember(2)]
    public DateTime Timestamp { get; set; }
    
    [ProtoMember(3)]
    public RunSessionEventDataDto EventData { get; set; }
}

[ProtoContract]
[ProtoInclude(100, typeof(RunSessionExpectedResultNothingDto))]
[ProtoInclude(101, typeof(RunSessionExpectedResultTableDto))]
[ProtoInclude(102, typeof(RunSessionExpectedResultScalarDto))]
public class RunSessionExpectedResultDto { public RunSessionExpectedResultDto() { } }

[ProtoContract]
public class RunSessionExpectedResultNothingDto : RunSessionExpectedResultDto {}

/// <summary>
/// SkipConstructor makes deserialization create this type without running its constructor.
/// </summary>
[ProtoContract(SkipConstructor = true)]
public class RunSessionExpectedResultTableDto : RunSessionExpectedResultDto
{
    [ProtoMember(1)]
    public string TableName { get; set; }
}

[ProtoContract]
public class RunSessionExpectedResultScalarDto : RunSessionExpectedResultDto
{
    [ProtoMember(2)]
    public string TableName { get; set; }
}
