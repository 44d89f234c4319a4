/*
 * Requests the start of a run session: which project to run, an id for the computation, the
 * assigned parameters and the session options.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class RunSessionStartRequestDto
{
    [ProtoMember(1)] 
    public ProjectReferenceDto ProjectReference { get; set; } = null!;

    /// <summary>
    /// ComputationId carries tag 4 although it is declared second. The tags, not the declaration
    /// order, fix its place on the wire.
    /// </summary>
    [ProtoMember(4)]
    public string ComputationId { get; set; } = null!;

    [ProtoMember(2)] 
    public List<AssignedParameterDto> Parameters { get; set; } = new();

    [ProtoMember(3)]
    public RunSessionOptionsDto Options { get; set; } = new();
}
