/*
 * Request carrying a path for a file name lookup in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetFileNameRequestDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }
    }
}
