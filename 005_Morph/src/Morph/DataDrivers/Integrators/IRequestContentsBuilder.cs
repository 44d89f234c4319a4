using System.Net.Http;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Sets the request body before the response handler is configured. Exactly one of these
    /// methods is called.
    /// </summary>
    public interface IRequestContentsBuilder
    {
        /// <summary>
        /// request has no body - only available for patch, put and update requests
        /// </summary>
        IResponseHandlerBuilder NoBody();

        /// <summary>
        /// sets request content. this is usually provided as a JSON serializable object. If it's a string, "string" content type is applied when Method is POST or PUT.
        /// The body is serialized into JSON using Json.NET library by default. Set ApplyAs and ApplyAsStringContent properties if you don't want it to be used.
        /// </summary>
        /// <param name="body">serializable body to use</param>
        IResponseHandlerBuilder WithBody(object body);

        /// <summary>
        /// allows specifying an integrator command object
        /// </summary>
        /// <param name="body">integrator command object instance</param>
        IResponseHandlerBuilder WithBody(IntegratorCommandObject body);
        
        /// <summary>
        /// allows instantiating request body's stream instance when all options are defined
        /// </summary>
        /// <param name="requestBodyFactory">function returning the instance of the request body</param>
        IResponseHandlerBuilder WithBodyFactory(RequestBodyFactory requestBodyFactory);
    }
}
