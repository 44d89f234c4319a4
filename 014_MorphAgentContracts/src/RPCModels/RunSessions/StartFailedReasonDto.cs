/*
 * Explains why a run session did not start: it was cancelled, or it failed with an array of errors
 * that starts empty rather than null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(Cancelled))]
[ProtoInclude(101, typeof(Failure))]
public abstract class StartFailedReasonDto
{
    [ProtoContract]
    public sealed class Cancelled : StartFailedReasonDto
    {
    }
        
    [ProtoContract]
    public sealed class Failure : StartFailedReasonDto
    {
        [ProtoMember(1)]
        public MorphErrorDto[] Errors { get; set; } = System.Array.Empty<MorphErrorDto>();
    }
}
