using System.IO;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Adapts an HTTP response object to use in Morph abstractions
    /// </summary>
    public interface IAdaptedHttpResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }

        /// <summary>
        /// Set the headers, status and length before writing here: writing starts the response.
        /// </summary>
        Stream Body { get; }

        /// <summary>
        /// Sets the header to this single value, replacing any value it had.
        /// </summary>
        void SetHeader(string name, string value);

        void RemoveHeader(string name);
    }
}
