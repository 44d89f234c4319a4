/*
 * Declares a WCF service contract of three request/response upload operations, each able to return
 * a GenericFault; implementations must also be disposable.
 */
using Morph.AgentContracts.RPCModels;
using System;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts
{
    /// <summary>
    /// This namespace is part of the contract's wire identity, so changing it breaks clients built
    /// against the current value.
    /// </summary>
    [ServiceContract(Namespace = "http://Morph.AgentContracts.RPCContracts")]
    public interface IStreamingRPCController : IDisposable
    {
        /// <summary>
        /// Only this operation also declares FileOperationFault, letting clients catch it apart
        /// from GenericFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileOperationFault))]
        [FaultContract(typeof(GenericFault))]
        FileUploadDataTransferResponseDto UploadFileStream(FileUploadDataTransferRequestDto request);

        [OperationContract]
        [FaultContract(typeof(GenericFault))]
        InstallLicenseDataTransferResponseDto UploadLicenseStream(InstallLicenseDataTransferRequestDto request);

        [OperationContract]
        [FaultContract(typeof(GenericFault))]
        UploadDatatypesMapTransferResponseDto UploadDatatypesMapStream(UploadDatatypesMapDataTransferRequestDto request);
    }
}
