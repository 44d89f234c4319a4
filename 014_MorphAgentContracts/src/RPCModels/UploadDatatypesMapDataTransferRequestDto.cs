/*
 * Message contract whose whole body is a stream carrying a datatypes map upload.
 */
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{
    [MessageContract]
    public class UploadDatatypesMapDataTransferRequestDto
    {
        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
