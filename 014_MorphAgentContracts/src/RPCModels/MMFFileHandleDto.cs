/*
 * Protobuf pair of a handle identifier string and the associated file size.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class MMFFileHandleDto
    {
        [ProtoMember(1)]
        public string HandleId { get; set; }

        [ProtoMember(2)]
        public long FileSize { get; set; }
    }
}
