/*
 * Exception for a failed custom API route parse; both constructors only forward a message, and
 * optionally an inner cause, to Exception.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.CustomRouting
{
    public class CustomApiRouteParseException : Exception
    {
        public CustomApiRouteParseException(string message) : base(message)
        { }

        public CustomApiRouteParseException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
