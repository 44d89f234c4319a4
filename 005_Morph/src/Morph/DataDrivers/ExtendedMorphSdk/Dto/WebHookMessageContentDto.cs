/*
 * Internal content of one web hook message as received over HTTP: body, path, method, query-string
 * and path parameters, headers, an encoding flag and a push time. The parameter and header lists
 * hold key/value items rather than a dictionary, so repeated keys are kept, in their order. All
 * values stay as received; nothing is decoded or validated in this class.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookMessageContentDto
  {
        /// <summary>
        /// The body is held as text under a Base64 name. Nothing in this class decodes it, so
        /// callers do any conversion to bytes.
        /// </summary>
        private string bodyBase64;

        private string path;

        private string httpMethod;

        /// <summary>
        /// None of the three lists is pre-created, so each can be null when the JSON omits it.
        /// </summary>
        private List<StringKeyValueItemDto> queryStringParameters;

        private List<StringKeyValueItemDto> pathParameters;

        private List<StringKeyValueItemDto> headers;

        /// <summary>
        /// Nullable, so a missing flag reads as null rather than false. Check HasValue before
        /// relying on it.
        /// </summary>
        private bool? isBase64Encoded;

        private string pushDateTime;

    public WebHookMessageContentDto()
    {
    }

    [DataMember(Name = "bodyBase64")]
    public string BodyBase64
    {
            get { return this.bodyBase64; }

            set { this.bodyBase64 = value; }
        }

    [DataMember(Name = "path")]
    public string Path
    {
            get { return this.path; }

            set { this.path = value; }
        }

    [DataMember(Name = "httpMethod")]
    public string HttpMethod
    {
            get { return this.httpMethod; }

            set { this.httpMethod = value; }
        }

    [DataMember(Name = "queryStringParameters")]
    public List<StringKeyValueItemDto> QueryStringParameters
    {
            get { return this.queryStringParameters; }

            set { this.queryStringParameters = value; }
        }

    [DataMember(Name = "pathParameters")]
    public List<StringKeyValueItemDto> PathParameters
    {
            get { return this.pathParameters; }

            set { this.pathParameters = value; }
        }

    [DataMember(Name = "headers")]
    public List<StringKeyValueItemDto> Headers
    {
            get { return this.headers; }

            set { this.headers = value; }
        }

    [DataMember(Name = "isBase64Encoded")]
    public bool? IsBase64Encoded
    {
            get { return this.isBase64Encoded; }

            set { this.isBase64Encoded = value; }
        }

    [DataMember(Name = "pushDateTime")]
    public string PushDateTime
    {
            get { return this.pushDateTime; }

            set { this.pushDateTime = value; }
        }
    }
}
