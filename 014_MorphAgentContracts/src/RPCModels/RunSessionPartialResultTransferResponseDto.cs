/*
 * Protobuf response returning the id of a transferred partial result.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class RunSessionPartialResultTransferResponseDto
    {
        [ProtoMember(1)]
        public string Id { get; set; }

    }
}
