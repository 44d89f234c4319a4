using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Reply after a datatypes map upload is finished.
    /// </summary>
    [ProtoContract]
    public class UploadDatatypesMapTransferResponseDto
    {
        /// <summary>
        /// Additional details about the upload, e.g. success message with warnings.
        /// </summary>
        [ProtoMember(1)]
        public string Message { get; set; }
    }
}
