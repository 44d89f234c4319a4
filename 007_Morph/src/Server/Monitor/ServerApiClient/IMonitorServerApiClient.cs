/*
 * Defines an internal asynchronous contract that sends a rescue admin login initiation request and
 * returns the server's response, with cancellation support.
 */
using Morph.Server.Monitor.ServerApiClient.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.Monitor.ServerApiClient {
    internal interface IMonitorServerApiClient {
        Task<RescueAdminLoginInitResponse> InitRescueAdminLoginAsync(RescueAdminLoginInitRequest request, CancellationToken cancellationToken);
    }
}
