/*
 * Protobuf response with no fields, so it serializes as an empty message.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class UploadRepositoryDataTransferResponseDto
    {

    }
}
