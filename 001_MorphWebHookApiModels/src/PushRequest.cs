/*
 * Holds an HTTP-style request as settable properties with no logic: body, path, method, query,
 * path and header values, an optional base64 flag and a timestamp.
 */
using System;
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels
{
    public class PushRequest
    {
        public string Body { get; set; }
        public string Path { get; set; }
        public string HttpMethod { get; set; }
        public Dictionary<string, string[]> MultiValueQueryStringParameters { get; set; }
        public Dictionary<string, string> PathParameters { get; set; }
        public Dictionary<string, string[]> MultiValueHeaders { get; set; }
        /// <summary>
        /// Nullable, so an unset flag stays null and is distinct from false.
        /// </summary>
        public bool? IsBase64Encoded { get; set; }

        public DateTime? PushDateTime { get; set; }
    }
}
