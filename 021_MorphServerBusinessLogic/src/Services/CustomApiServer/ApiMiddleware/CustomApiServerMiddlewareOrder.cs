/*
 * Gives each custom API middleware step a number. The two OData steps reuse 2 and 5, the same
 * values as custom routing and custom endpoint execution.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    public static class CustomApiServerMiddlewareOrder
    {
        public static readonly int CustomApiCorsMiddleware = 1;
        public static readonly int CustomApiRoutingMiddleware = 2;
        public static readonly int CustomApiAuthenticationMiddleware = 3;
        public static readonly int CustomApiLicensingMiddleware = 4;
        public static readonly int CustomApiEndpointExecutionMiddleware = 5;
        /// <summary>
        /// OData routing shares value 2 with custom routing, and OData execution shares value 5
        /// with custom execution.
        /// </summary>
        public static readonly int ODataRoutingMiddleware = 2;
        public static readonly int ODataEndpointExecutionMiddleware = 5;
    }
}
