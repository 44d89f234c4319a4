/*
 * Runs network drive mapping on a remote agent over RPC, passing the caller's cancellation token
 * along as a CallContext. Map and unmap report their outcome as an F# Result: Ok of unit on
 * success, otherwise Error with the agent's error text or the message of a caught exception.
 * Cancellation is not turned into an Error and propagates as an exception. QueryMappedDisksAsync
 * returns the agent's drive list as models and lets every exception propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels.DrivesMapping;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Microsoft.FSharp.Control;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    public sealed class NetworkDriveMapperProviderProxy : INetworkDriveMapperProvider
    {
        private readonly IAgentsRPCServicesProxyPool _agentsRPCServicesProxyPool;

        public NetworkDriveMapperProviderProxy(IAgentsRPCServicesProxyPool agentsRPCServicesProxyPool)
        {
            _agentsRPCServicesProxyPool = agentsRPCServicesProxyPool;
        }

        public async Task<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>> MapDriveAsync(string drive, string resourceUnc, NetworkDriveAuthentication authentication,
            CancellationToken cancellationToken)
        {

           
            // The try block also covers building the DTO, so a failure while converting the
            // authentication becomes an Error result instead of an exception. The filter lets
            // OperationCanceledException and its subclasses through to the caller.
            try
            {
                var requestDto = new MapDriveRequestDto
                {
                    Drive = drive,
                    ResourceUnc = resourceUnc,
                    Authentication =  NetworkDriveAuthenticationDtoBuilder.ToDto(authentication)
                };

                var callContext = cancellationToken.AsCallContext();
                var result = await _agentsRPCServicesProxyPool.Get<IDrivesMappingRPCController>().MapDrive(requestDto, callContext).ConfigureAwait(false);;
                // F# represents unit as null in .NET, so NewOk(null) is the Ok-of-unit value.
                return result.Success ? Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewOk(null) : Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError(result.ErrorText);

            }
            catch (Exception exception) when (!(exception is System.OperationCanceledException))
            {
                return Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError(exception.Message);
            }
          
        }

        public async Task<List<SystemMappedNetworkDrive>> QueryMappedDisksAsync(CancellationToken cancellationToken)
        {
            var requestDto = new QueryMappedDrivesRequestDto() { };
            var callContext = cancellationToken.AsCallContext();
            var result = await _agentsRPCServicesProxyPool.Get<IDrivesMappingRPCController>().QueryMappedDisks(requestDto, callContext).ConfigureAwait(false);;

            // A null Values list would throw here; otherwise each DTO is mapped in order into the
            // returned list.
            var responseDto = result.Values;
            return responseDto.Select(SystemMappedNetworkDriveDtoBuilder.ToModel).ToList();
        }

        public async Task<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>> UnmapDriveAsync(string drive, CancellationToken cancellationToken)
        {
            // Follows the same pattern as MapDriveAsync: a false Success flag or any
            // non-cancellation exception becomes an Error with text.
            try
            {
                var requestDto = new UnMapDriveRequestDto
                {
                    Drive = drive
                };

                var callContext = cancellationToken.AsCallContext();
                var result = await _agentsRPCServicesProxyPool.Get<IDrivesMappingRPCController>().UnmapDrive(requestDto, callContext).ConfigureAwait(false);;
                return result.Success ? Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewOk(null) : Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError(result.ErrorText);
            }
            catch (Exception exception) when (!(exception is System.OperationCanceledException))
            {
                return Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError(exception.Message);
            }
        }
    }
}
