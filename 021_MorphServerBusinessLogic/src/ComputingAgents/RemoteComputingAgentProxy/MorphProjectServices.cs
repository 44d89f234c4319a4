/*
 * Sends project queries to the agent's project-services RPC controller. Results come back as DTOs
 * and are turned into server models by the matching DTO builders. Saving a virtual project first
 * serializes it into memory and then streams it to the agent, which returns the new project's id.
 * The remote calls use ConfigureAwait(false), so their continuations do not need to return to the
 * caller's synchronization context.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ProtoBuf.Grpc;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.ProjectServices;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    internal class MorphProjectServices : IMorphProjectServices
    {
        private readonly IAgentsRPCServicesProxyPool _agentsRPCServicesProxyPool;

        public MorphProjectServices(IAgentsRPCServicesProxyPool agentsRPCServicesProxyPool)
        {
            _agentsRPCServicesProxyPool = agentsRPCServicesProxyPool;
        }

        public async Task<MorphProjectDetails> GetProjectDetailsAsync(string projectPath, Microsoft.FSharp.Core.FSharpOption<string> startupModule, ParameterFilter parameterFilter)
        {
            ParameterFilterDto parameterFilterDto;
            // Translates the F# ParameterFilter union into the DTO union: IncludeAll becomes
            // AllParameters and Specific copies its name list into SpecifiedParameters. Any other
            // case throws, and a null filter fails here with a NullReferenceException.
            if (parameterFilter.IsIncludeAll)
            {
                parameterFilterDto = new ParameterFilterDto.AllParameters();
            }
            else if (parameterFilter is ParameterFilter.Specific specific)
            {
                parameterFilterDto = new ParameterFilterDto.SpecifiedParameters {Names = specific.Item };
            }
            else
            {
                throw new InvalidOperationException("Unknown ParameterFilter type: " + parameterFilter.GetType().Name);
            }

            // The F# option for the startup module is converted by AsNullableString into a plain
            // string field for the request.
            var request = new GetProjectDetailsRequestDto
            {
                ProjectPath = projectPath,
                StartupModule = startupModule.AsNullableString(),
                ParameterFilter = parameterFilterDto
            };

            var projectServicesClient = _agentsRPCServicesProxyPool.Get<IMorphProjectServicesRPCController>();
            var dto = await projectServicesClient.GetProjectDetails(request).ConfigureAwait(false);

            // The builder maps the agent's reply into the server's project-details model.
            return MorphProjectDetailsDtoBuilder.ToModel(dto);
        }

        public async Task<MorphProjectModuleInfoCollection> GetModulesAsync(string projectPath)
        {
            var request = new GetProjectModulesRequestDto
            {
                ProjectPath = projectPath
            };

            var projectServicesClient = _agentsRPCServicesProxyPool.Get<IMorphProjectServicesRPCController>();
            var dto = await projectServicesClient.GetProjectModules(request).ConfigureAwait(false);

            return MorphProjectModuleInfoDtoBuilder.ToModel(dto);
        }

        public async Task<MorphGenerateDocumentationResponse> GenerateDocumentationAsync(MorphGenerateDocumentationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The request model is converted to a DTO before it is sent, and the reply DTO is
            // mapped back by the same builder.
            var requestDto = MorphDocumentationDtoBuilder.ToDto(request);
            var projectServicesClient = _agentsRPCServicesProxyPool.Get<IMorphProjectServicesRPCController>();
            var responseDto = await projectServicesClient.GenerateDocumentation(requestDto).ConfigureAwait(false);
            return MorphDocumentationDtoBuilder.ToModel(responseDto);
        }

        public async Task<Guid> SaveVirtualProject(Morph.CSContracts.Project project, System.Threading.CancellationToken cancellationToken = default)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // The whole serialized project is held in memory. The using block disposes the buffer
            // after the upload, including when the upload throws.
            using (var stream = new MemoryStream())
            {
                project.SaveStream(stream, true);
                // Writing leaves the position at the end of the buffer; rewinding lets the upload
                // read the project from its first byte.
                stream.Seek(0, SeekOrigin.Begin);

                var metadata = new ProjectUploadMetadata();
                var module = _agentsRPCServicesProxyPool.Get<IAgentIncomingStreamingRPCController>();
                // Unlike the two uploads in AgentManagement, this one passes the caller's
                // cancellation token to the helper.
                var result = await StreamingUploadHelper.UploadStreamAsync<ProjectUploadChunk, ProjectUploadMetadata, UploadProjectDataTransferResponseDto>(
                    // The explicit type arguments take the stream as a Stream, so it needs no cast
                    stream,
                    metadata,
                    module.UploadProjectStream,
                    (data, meta) => new ProjectUploadChunk { Data = data, Metadata = meta },
                    cancellationToken
                );

                // The id is the one returned in the agent's upload response.
                return result.ProjectId;
            }
        }
    }
}
