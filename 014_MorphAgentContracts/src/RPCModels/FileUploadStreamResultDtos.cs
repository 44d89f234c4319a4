/*
 * Protobuf responses returned after streamed uploads: a destination file name, and a license
 * validity flag with its message.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    #region File Upload
    [ProtoContract]
    public class FileUploadDataTransferResponseDto
    {
        [ProtoMember(1)]
        public string DestFileName { get; set; }
    }

    [ProtoContract]
    public class InstallLicenseDataTransferResponseDto
    {
        [ProtoMember(1)]
        public bool IsValid { get; set; }

        [ProtoMember(2)]
        public string Message { get; set; }
    }
    #endregion
}
