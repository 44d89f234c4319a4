/*
 * Message payload for an HTTP request received through a gateway, with its body, path, method,
 * query, path and header values; the constructor sets Type to "ApiGatewayPayload".
 */
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels
{
    public class ApiGatewayPayload: MessagePayload
    {
        public ApiGatewayPayload()
        {
            Type = "ApiGatewayPayload";
        }
        
        public string Body { get; set; }
        public string Path { get; set; }
        public string HttpMethod { get; set; }
        
        public Dictionary<string, string[]> MultiValueQueryStringParameters { get; set; }
        public Dictionary<string, string> PathParameters { get; set; }
        public Dictionary<string, string[]> MultiValueHeaders { get; set; }
        /// <summary>
        /// Nullable, so a payload can leave it unstated whether Body is Base64-encoded.
        /// </summary>
        public bool? IsBase64Encoded { get; set; }
    }
}
