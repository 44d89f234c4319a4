/*
 * Protobuf response returning the Guid of the uploaded project.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class UploadProjectDataTransferResponseDto
    {
        [ProtoMember(1)]
        public Guid ProjectId { get; set; }
    }
}
