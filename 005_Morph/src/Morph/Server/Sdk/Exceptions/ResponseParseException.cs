using System;

namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>The server's answer could not be read as the expected body.</summary>
    public class ResponseParseException : MorphClientBaseException
    {
        public ResponseParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
