using System.IO;
using System.Net;
using System.Text;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Adapts an HTTP request object to use in Morph abstractions
    /// </summary>
    public interface IAdaptedHttpRequest
    {
        /// <summary>
        /// Reading a stream consumes it, so read it once unless it supports seeking.
        /// </summary>
        Stream Body { get; }
        string PathValue { get; }
        string Method { get; }
        string Scheme { get; }
        string HostString { get; }
        IAdaptedHeaderDictionary Headers { get; }
        IAdaptedQueryCollection Query { get; }
        IPAddress RemoteIpAddress { get; }
        Encoding Encoding { get; }
        bool IsLocalRequest { get; }
    }
}
