/*
 * Reply to the file name request, carrying the name as a string in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetFileNameResponseDto
    {
        [ProtoMember(1)]
        public string FileName
        {
            get;
            set;
        }
    }
}
