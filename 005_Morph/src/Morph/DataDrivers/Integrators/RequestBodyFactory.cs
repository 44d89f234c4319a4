/*
 * Pairs an HTTP method with a delegate that builds the request body from an IntegratorContext. Get
 * gives a GET with no body, and Command gives a body that is fixed when the factory is made.
 */
using System.Net.Http;
using Morph.DataDrivers.Common;

namespace Morph.DataDrivers.Integrators
{
    public class RequestBodyFactory
    {
        public delegate IntegratorCommandObject RequestBodyGenerator(IntegratorContext context);


        private readonly HttpMethod method;

        private readonly RequestBodyGenerator generator;

        public RequestBodyFactory(HttpMethod method, RequestBodyGenerator generator)
        {
            this.method = method;
            // A null generator is replaced by one that returns null, so BodyGenerator can be
            // invoked without a null check.
            this.generator = generator ?? (a => null);
        }

        public HttpMethod Method => this.method;

        public RequestBodyGenerator BodyGenerator => this.generator;

        /// <summary>
        /// Each access builds a new instance.
        /// </summary>
        public static RequestBodyFactory Get => new RequestBodyFactory(HttpMethod.Get, a => null);

        public static RequestBodyFactory Command(HttpMethod method, IntegratorCommandObject body)
            => new RequestBodyFactory(method, a => body);
    }
}
