/*
 * Exception carrying a message and the HTTP method whose handler it concerns, with that method
 * exposed read-only through HttpMethod.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiServerHttpMethodHandlerCompilationException : Exception
    {
        public string HttpMethod { get; }

        public ApiServerHttpMethodHandlerCompilationException(string message, string httpMethod)
            : base(message)
        {
            HttpMethod = httpMethod;
        }
    }
}
