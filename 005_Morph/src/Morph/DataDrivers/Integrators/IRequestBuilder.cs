namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Chooses the HTTP method. GET and a custom request with a body factory skip the contents
    /// step; DELETE, POST, PUT and a custom method go to IRequestContentsBuilder.
    /// </summary>
    public interface IRequestBuilder
    {
        /// <summary>
        /// sets request type to GET
        /// </summary>
        /// <param name="url">full url to request</param>
        IResponseHandlerBuilder GetRequest(string url);

        /// <summary>
        /// sets request type to GET
        /// </summary>
        IResponseHandlerBuilder GetRequest(IntegratorContext context);

        /// <summary>
        /// sets request type to DELETE
        /// </summary>
        /// <param name="uri">full url to request</param>
        IRequestContentsBuilder DeleteRequest(string uri);

        /// <summary>
        /// sets request type to POST
        /// </summary>
        /// <param name="uri">full url to request</param>
        IRequestContentsBuilder PostRequest(string uri);

        /// <summary>
        /// sets request type to PUT
        /// </summary>
        /// <param name="uri">full url to request</param>
        IRequestContentsBuilder PutRequest(string uri);

        /// <summary>
        /// allows setting any request
        /// </summary>
        /// <param name="context">integrator context</param>
        IRequestContentsBuilder CustomRequest(IntegratorContext context, System.Net.Http.HttpMethod method);

        /// <summary>
        /// allows setting any request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="method"></param>
        IRequestContentsBuilder CustomRequest(string uri, System.Net.Http.HttpMethod method);

        /// <summary>
        /// allows specifying custom request body
        /// </summary>
        /// <param name="integratorContext">integrator context</param>
        /// <param name="requestBodyFactory">request body factory - body instantiation</param>
        IResponseHandlerBuilder CustomRequest(IntegratorContext integratorContext, RequestBodyFactory requestBodyFactory);
    }
}
