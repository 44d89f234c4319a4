using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Integrators
{
    public sealed partial class IntegratorRequestService
    {
        /// <summary>
        /// The exception a failed answer stands for, made the way a request sent through this service makes it:
        /// by the error service when one is set, else from the status code and reason phrase. For callers that
        /// send a request on their own client.
        /// </summary>
        public async Task<ApiException> ExtractError(HttpResponseMessage response)
        {
            return errorService != null
                ? await errorService.CreateExceptionAsync(response).ConfigureAwait(false)
                : new ApiException((int)response.StatusCode, response.ReasonPhrase);
        }
    }
}
