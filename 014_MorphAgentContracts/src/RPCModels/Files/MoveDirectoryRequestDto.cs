/*
 * Request to move a directory from SourceDirName in field 1 to DestDirName in field 2. The field
 * numbers, not the names, decide which string is the source on the wire.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class MoveDirectoryRequestDto
    {
        [ProtoMember(1)]
        public string SourceDirName
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string DestDirName
        {
            get;
            set;
        }
    }
}
