/*
 * Request carrying a path to be resolved to a full path.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetFullPathRequestDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }
    }
}
