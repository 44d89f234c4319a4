/*
 * Receives streamed uploads over WCF and routes each one to a single destination: a raw stream
 * copied into a file at the requested path, license data passed to the license provider, or a
 * datatypes map passed to the datatypes-map provider. Every operation runs its work inside the
 * inherited MapFaults. The file upload also aborts the current channel before rethrowing any
 * failure. Dispose only records a flag.
 */
using System;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.Services;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentBase.Services.ComputingAgentHost;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using System.IO;
using System.ServiceModel;

namespace Morph.Agent.RPCControllers
{
    /// <summary>
    /// PerCall gives each request its own controller instance, so the fields carry nothing between
    /// requests. IncludeExceptionDetailInFaults set to false keeps exception details out of the
    /// faults sent back to the client.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        EnsureOrderedDispatch = false,
        IncludeExceptionDetailInFaults = false)]
    public class DataStreamingRPCController : WcfBase, IStreamingRPCController, IDisposable
    {
        bool disposedValue;
        private readonly ILicenseAgentProvider _licenseAgentProvider;
        private readonly IDatatypesMapAgentProvider _datatypesMapAgentProvider;

        public DataStreamingRPCController(ILicenseAgentProvider licenseAgentProvider,
            IDatatypesMapAgentProvider datatypesMapAgentProvider)
        {
            _licenseAgentProvider = licenseAgentProvider;
            _datatypesMapAgentProvider = datatypesMapAgentProvider;
        }

        public FileUploadDataTransferResponseDto UploadFileStream(FileUploadDataTransferRequestDto request)
        {
            return MapFaults(() =>
            {
                try
                {
                    // FileMode.Create replaces any existing file at the path, and FileShare.None
                    // keeps other opens out until the using block disposes the stream.
                    using (FileStream targetStream = new FileStream(request.DestFilePath, FileMode.Create,
                               FileAccess.ReadWrite, FileShare.None))
                    {
                        var dataStream = request.Data;
                        // CopyTo reads the incoming stream to its end, so the response is built
                        // only after the whole upload has been written.
                        dataStream.CopyTo(targetStream);
                        return new FileUploadDataTransferResponseDto {DestFileName = request.DestFilePath};
                    }
                }
                catch (Exception)
                {
                    // Aborting tears down the channel of the current call, and throw; then
                    // rethrows the same exception so MapFaults receives it.
                    OperationContext.Current.Channel.Abort();
                    throw;
                }
            });
        }

        private void Channel_Closed(object sender, EventArgs e)
        {
        }

        // following simple dispose pattern
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public InstallLicenseDataTransferResponseDto UploadLicenseStream(InstallLicenseDataTransferRequestDto request)
        {
            return MapFaults(() =>
            {
                // Validity and message are copied from the install result, so an invalid license
                // comes back as IsValid false with its message rather than as an exception from
                // this method.
                InstallLicenseResult response = _licenseAgentProvider.InstallLicense(request.Data);
                return new InstallLicenseDataTransferResponseDto
                {
                    IsValid = response.IsValid, Message = response.Message
                };
            });
        }

        public UploadDatatypesMapTransferResponseDto
            UploadDatatypesMapStream(UploadDatatypesMapDataTransferRequestDto request)
        {
            // The value MapFaults returns is discarded; the fixed "Installed" message is sent back
            // whenever the install call does not throw.
            MapFaults(() => _datatypesMapAgentProvider.InstallDatatypesMap(request.Data));
            return new UploadDatatypesMapTransferResponseDto
            {
                Message = "Installed"
            };
        }
    }
}
