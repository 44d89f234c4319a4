/*
 * Agent stage report: the request wraps one polymorphic message whose concrete subtype names the
 * stage, ready to initialize, shutting down or waiting.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration;

[ProtoContract]
public class ReportAgentStageRequest
{
    [ProtoMember(1)]
    public AgentStageReportMessageDto? Message { get; set; }
}

/// <summary>
/// The ProtoInclude tags 100 to 102 select the subtype on the wire; they must stay fixed and must
/// not collide with member numbers of the base.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(ReadyToInitialize))]
[ProtoInclude(101, typeof(ShuttingDown))]
[ProtoInclude(102, typeof(WaitingToComplection))]
public abstract class AgentStageReportMessageDto
{
    [ProtoContract]
    public sealed class ReadyToInitialize : AgentStageReportMessageDto { }
    [ProtoContract]
    public sealed class ShuttingDown : AgentStageReportMessageDto { }
    [ProtoContract]
    public sealed class WaitingToComplection : AgentStageReportMessageDto { }
}
