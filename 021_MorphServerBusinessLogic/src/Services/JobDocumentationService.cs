/*
 * Generates documentation for a job. It resolves the computing agent that serves the job's space,
 * unwraps that space's repository caching details, and asks the agent's project services to
 * document the job's project path. On success it returns a JobDocumentation marked as generated,
 * with the agent's file path and update time. Any exception from the repository lookup or from
 * generation is turned into an ungenerated result that carries the exception message. Null
 * arguments still throw.
 */
using Morph.Server.BusinessLogic.Interfaces;
using System;
using System.Threading.Tasks;

using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public class JobDocumentationService : IJobDocumentationService
    {
        private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        public JobDocumentationService(
            ISpaceSharedConnectorsService spaceSharedConnectorsService,
            IComputingAgentResolvingService computingAgentResolvingService)
        {
            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _computingAgentResolvingService = computingAgentResolvingService;
        }

        public async Task<JobDocumentation> GenerateDocumentationAsync(IServerSpace serverSpace, ServerJob job)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            // Agent resolution sits outside the try block, so a failure here reaches the caller
            // instead of becoming a GenerationError.
            var computingAgent = _computingAgentResolvingService.ResolveAgent(serverSpace);

            try
            {
                // Either passes the details through on success and rethrows the carried exception
                // on failure, so the catch below reports it like any generation error.
                var repository = OptionExt.Either<RepositoryCachingDetails, Exception, RepositoryCachingDetails>(
                    _spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace),
                    x => x,
                    x => throw x);
                var result = await computingAgent.MorphProjectServices.GenerateDocumentationAsync(new MorphGenerateDocumentationRequest(repository, job.ProjectPath));
                return new JobDocumentation
                {
                    DocLastUpdated = result.DocLastUpdated,
                    IsGenerated = true,
                    JobId = job.ID,
                    PhysicalFileLocation = result.DocumentationFilePath
                };
            }
            catch (Exception ex)
            {
                // Only the message survives; DocLastUpdated and PhysicalFileLocation stay unset on
                // failure.
                return new JobDocumentation
                {
                    GenerationError = ex.Message,
                    IsGenerated = false,
                    JobId = job.ID
                };
            }
        }
    }
}
