using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// An error response ready to send: its body text and its Content-Type header value.
    /// </summary>
    [Serializable]
    public sealed class RenderedErrorResponse
    {
        public RenderedErrorResponse(string body, string contentType)
        {
            this.Body = body;
            this.ContentType = contentType;
        }

        public string Body { get; }

        public string ContentType { get; }
    }
}
