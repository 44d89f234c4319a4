/*
 * Asks for metadata of the drive whose path is in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetDriveMetadataRequestDto
    {
        [ProtoMember(1)]
        public string DrivePath
        {
            get;
            set;
        }
    }
}
