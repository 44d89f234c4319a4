/*
 * Base exception for API failures that carries an HTTP status code as an int, set from a number or
 * an HttpStatusCode. Subclasses fix the code, such as 409 for
 * InvalidWebTaskExecutionStateException.
 */
using System;
using System.Net;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class HttpApiException : Exception
    {
        /// <summary>
        /// Constructors that take no message keep the base exception's default message.
        /// </summary>
        public HttpApiException(int httpStatusCode)
        {
            StatusCode = httpStatusCode;
        }

        public HttpApiException(HttpStatusCode httpStatusCode)
        {
            StatusCode = (int) httpStatusCode;
        }

        /// <summary>
        /// A failure given only a message defaults to status 500.
        /// </summary>
        public HttpApiException(string message)
            : this(500, message)
        {

        }

        public HttpApiException(int httpStatusCode, string message)
            : base(message)
        {
            StatusCode = httpStatusCode;
        }

        public HttpApiException(HttpStatusCode httpStatusCode, string message)
            : base(message)
        {
            StatusCode = (int) httpStatusCode;
        }

        // ReSharper disable once InconsistentNaming
        public int StatusCode { get; }
    }

    public class InvalidWebTaskExecutionStateException : HttpApiException
    {
        public InvalidWebTaskExecutionStateException() : base(HttpStatusCode.Conflict)
        {
        }

        public InvalidWebTaskExecutionStateException(string message) : base(HttpStatusCode.Conflict, message)
        {
        }
    }
}
