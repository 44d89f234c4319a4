/*
 * Forwards agent-management requests to a remote computing agent over RPC. Each call fetches a
 * controller proxy from the shared pool, builds a request DTO and awaits the remote call, so the
 * pool is the only state the class keeps. License and data-types-map contents are sent as chunked
 * streams through StreamingUploadHelper, and a factory lambda pairs each chunk of data with the
 * upload's metadata object.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Grpc.Core;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    internal class AgentManagement : IAgentManagement
    {
        private readonly IAgentsRPCServicesProxyPool _servicesProxyPool;

        public AgentManagement(IAgentsRPCServicesProxyPool servicesProxyPool)
        {
            // A null pool is rejected here, so every later Get call can rely on it being present.
            _servicesProxyPool = servicesProxyPool ?? throw new ArgumentNullException(nameof(servicesProxyPool));
        }

        public async Task Configure(AgentConfiguration agentConfiguration)
        {
            if (agentConfiguration == null)
            {
                throw new ArgumentNullException(nameof(agentConfiguration));
            }

            // The controller is taken from the pool on each call rather than stored in a field.
            var controller = _servicesProxyPool.Get<IAgentManagementRPCController>();
            // Only ProductId and OtherLogsFolder are sent to the agent; no other part of the
            // configuration is transmitted.
            await controller.Initialize(new AgentInitializationDto
            {
                ProductId = agentConfiguration.ProductId,
                OtherLogsFolder = agentConfiguration.OtherLogsFolder
            });
        }

        public async Task<InstallLicenseResult> LicenseInstall(Stream licenseContent)
        {
            if (licenseContent == null)
            {
                throw new ArgumentNullException(nameof(licenseContent));
            }

            // The metadata is created empty and the same instance is passed to every chunk built
            // by the lambda below.
            var metadata = new LicenseUploadMetadata();
            var module = _servicesProxyPool.Get<IAgentIncomingStreamingRPCController>();
            // The helper sends the stream's content through UploadLicenseStream and returns the
            // agent's single response once the upload finishes.
            var result = await StreamingUploadHelper.UploadStreamAsync<LicenseUploadChunk, LicenseUploadMetadata, InstallLicenseDataTransferResponseDto>(
                licenseContent,
                metadata,
                module.UploadLicenseStream,
                (data, meta) => new LicenseUploadChunk { Data = data, Metadata = meta }
            );

            // Only the validity flag and the message from the agent's response are copied into the
            // result.
            return new InstallLicenseResult {IsValid = result.IsValid, Message = result.Message};
        }

        public async Task CancellAllAndStop()
        {
            var controller = _servicesProxyPool.Get<IAgentManagementRPCController>();
            // Sends the Shutdown request, whereas WaitUntilCompleteAndStop sends SoftShutdown to
            // the same controller.
            await controller.Shutdown(new ShutdownRequestDto());
        }

        public async Task CancelDistributedJob(Guid distributedJobId)
        {
            var controller = _servicesProxyPool.Get<IAgentManagementRPCController>();
            await controller.CancelDistributedJob(new DistributedJobIdentifierDto { DistributedJobId = distributedJobId});
        }

        public async Task ConfigureOutgoingSsl(OutgoingSslSettings outgoingSslSettings)
        {
            var controller = _servicesProxyPool.Get<IAgentManagementRPCController>();
            // The server-side settings model is turned into its DTO before it crosses the RPC
            // boundary.
            await controller.ConfigureOutgoingSsl(OutgoingSslSettingsDtoBuilder.ToDto(outgoingSslSettings));
        }

        public async Task SetAgentInternalStateToRunning()
        {
            var controller = _servicesProxyPool.Get<IAgentManagementRPCController>();
            await controller.Run(new RunRequestDto());
        }

        public async Task WaitUntilCompleteAndStop()
        {
            var controller = _servicesProxyPool.Get<IAgentManagementRPCController>();
            await controller.SoftShutdown(new SoftShutdownRequestDto());
        }

        public async Task UploadDataTypesMap(Stream dataTypesMapContent)
        {
            if (dataTypesMapContent == null)
            {
                throw new ArgumentNullException(nameof(dataTypesMapContent));
            }

            var metadata = new DatatypesMapMetadata();
            var module = _servicesProxyPool.Get<IAgentIncomingStreamingRPCController>();
            // The agent's response is not returned, so this method reports failure only through an
            // exception from the helper.
            await StreamingUploadHelper.UploadStreamAsync<DatatypesMapChunk, DatatypesMapMetadata, UploadDatatypesMapTransferResponseDto>(
                dataTypesMapContent,
                metadata,
                module.UploadDatatypesMapStream,
                (data, meta) => new DatatypesMapChunk { Data = data, Metadata = meta }
            );;
        }
    }
}
