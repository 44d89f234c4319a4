/*
 * Protobuf paging settings holding a Limit and a Skip count as integers.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class PagingConfigurationDto
    {
        [ProtoMember(1)]
        public int Limit { get; set; }
        [ProtoMember(2)]
        public int Skip { get; set; }
    }
}
