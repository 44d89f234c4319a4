/*
 * Request to move a file from SourceFilePath in field 1 to DestFilePath in field 2. The field
 * numbers, not the names, decide which string is the source on the wire.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class MoveFileRequestDto
    {
        [ProtoMember(1)]
        public string SourceFilePath
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string DestFilePath
        {
            get;
            set;
        }
    }
}
