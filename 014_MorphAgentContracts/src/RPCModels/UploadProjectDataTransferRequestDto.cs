/*
 * Message contract whose whole body is a stream carrying the project data being uploaded.
 */
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{
    [MessageContract]
    public class UploadProjectDataTransferRequestDto
    {
        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
