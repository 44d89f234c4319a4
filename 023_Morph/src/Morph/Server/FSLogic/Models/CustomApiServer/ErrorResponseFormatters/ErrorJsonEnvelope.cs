using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// The outer JSON object of an error response; it holds the error data under "error", as the
    /// XML responses hold it under an Error element.
    /// </summary>
    [Serializable]
    public sealed class ErrorJsonEnvelope
    {
        public ErrorJsonEnvelope(object error)
        {
            this.error = error;
        }

        public object error;
    }
}
