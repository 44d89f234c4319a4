using System.Net.Http;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Final step of the chain: WithErrorService returns the finished IntegratorRequestService.
    /// </summary>
    public interface IQueryServiceErrorHandlerBuilder
    {
        /// <summary>
        /// allows specifying custom error logic. it will be evaluated and produce results
        /// </summary>
        IQueryServiceErrorHandlerBuilder WithCustomErrorDetection(System.Func<HttpResponseMessage, bool> isError);

        /// <summary>
        /// allows to supply custom error service
        /// </summary>
        IntegratorRequestService WithErrorService(IntegratorErrorService errorService);
    }
}
