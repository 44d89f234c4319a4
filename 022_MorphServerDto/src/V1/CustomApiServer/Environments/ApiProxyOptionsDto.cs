using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Wraps configuration over the proxy servers support.
    /// </summary>
    public sealed class ApiProxyOptionsDto
    {
        /// <summary>
        /// How the headers up the stream are handled.
        /// </summary>
        public ProxyHeadersHandlingDto HeadersHandling { get; set; }
    }

}
