using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.AgentSdk.Benchmarks;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{

    /// <summary>
    /// API for the Admin-only Stream Transfer Benchmark UI.
    /// </summary>
    [Route("api/v1/admin/agent-stream-benchmarks")]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public sealed class AgentStreamTransferBenchmarkApiController : BaseApiController
    {
        private readonly IStreamTransferBenchmarkService _benchmarkService;

        /// <summary>
        /// Creates an instance of the API controller.
        /// </summary>
        public AgentStreamTransferBenchmarkApiController(IStreamTransferBenchmarkService benchmarkService)
        {
            // Fails at construction rather than on the first request if the service is not
            // registered.
            _benchmarkService = benchmarkService ?? throw new ArgumentNullException(nameof(benchmarkService));
        }

        /// <summary>
        /// Runs a stream-transfer benchmark for an online agent and returns the aggregated result.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> RunAsync([FromBody] StreamTransferBenchmarkRequestDto request, CancellationToken cancellationToken)
        {
            // Request validation and agent selection are left to the service; the controller only
            // returns its result with 200.
            var response = await _benchmarkService.RunAsync(request, cancellationToken).ConfigureAwait(false);
            return Ok(response);
        }
    }
}
