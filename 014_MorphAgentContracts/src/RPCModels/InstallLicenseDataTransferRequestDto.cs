/*
 * Message contract whose whole body is a stream carrying the license data to install.
 */
using System.IO;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCModels
{
    [MessageContract]
    public class InstallLicenseDataTransferRequestDto
    {
        [MessageBodyMember(Order = 1)]
        public Stream Data { get; set; }
    }
}
