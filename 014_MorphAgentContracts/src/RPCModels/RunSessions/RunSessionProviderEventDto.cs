/*
 * Lists the events a run-session provider can send, as one polymorphic message. The events are a
 * new count of run sessions, a failed partial stream upload, or an error text. A receiver switches
 * on the concrete type decoded from the ProtoInclude tag.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(RunSessionsCountChanged))]
[ProtoInclude(101, typeof(PartialStreamUploadFailed))]
[ProtoInclude(102, typeof(ErrorOccured))]
public abstract class RunSessionProviderEventDto
{
    [ProtoContract]
    public class RunSessionsCountChanged : RunSessionProviderEventDto
    {
        [ProtoMember(1)]
        public int RunSessionsCount { get; set; }
    }

    /// <summary>
    /// Pairs the output data token of the failed upload with the reason text.
    /// </summary>
    [ProtoContract]
    public class PartialStreamUploadFailed : RunSessionProviderEventDto
    {
        [ProtoMember(1)]
        public string OutputDataToken { get; set; } = null!;

        [ProtoMember(2)]
        public string Reason { get; set; } = null!;
    }

    [ProtoContract]
    public sealed class ErrorOccured : RunSessionProviderEventDto
    {
        [ProtoMember(1)]
        public string ErrorText { get; set; } = null!;
    }
}
