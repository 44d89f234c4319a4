using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// The captured HTTP request that triggered a webhook.
  /// </summary>
  [DataContract]
  internal sealed class WebHookMessageContentDto
  {
        private string qfd;

        private string qfe;

        private string qff;

        private List<StringKeyValueItemDto> qfg;

        private List<StringKeyValueItemDto> qfh;

        private List<StringKeyValueItemDto> qfi;

        private bool? qfj;

        private string qfk;

    public WebHookMessageContentDto()
    {
    }

    /// <summary>
    /// Body as a string; IsBase64Encoded tells whether it needs decoding before use.
    /// </summary>
    [DataMember(Name = "bodyBase64")]
    public string BodyBase64
    {
            get { return this.qfd; }

            set { this.qfd = value; }
        }

    [DataMember(Name = "path")]
    public string Path
    {
            get { return this.qfe; }

            set { this.qfe = value; }
        }

    [DataMember(Name = "httpMethod")]
    public string HttpMethod
    {
            get { return this.qff; }

            set { this.qff = value; }
        }

    /// <summary>
    /// Name and value pairs kept as lists, so repeated names stay allowed and in order.
    /// </summary>
    [DataMember(Name = "queryStringParameters")]
    public List<StringKeyValueItemDto> QueryStringParameters
    {
            get { return this.qfg; }

            set { this.qfg = value; }
        }

    [DataMember(Name = "pathParameters")]
    public List<StringKeyValueItemDto> PathParameters
    {
            get { return this.qfh; }

            set { this.qfh = value; }
        }

    [DataMember(Name = "headers")]
    public List<StringKeyValueItemDto> Headers
    {
            get { return this.qfi; }

            set { this.qfi = value; }
        }

    /// <summary>
    /// Nullable because the server may omit the flag; null is neither true nor false.
    /// </summary>
    [DataMember(Name = "isBase64Encoded")]
    public bool? IsBase64Encoded
    {
            get { return this.qfj; }

            set { this.qfj = value; }
        }

    [DataMember(Name = "pushDateTime")]
    public string PushDateTime
    {
            get { return this.qfk; }

            set { this.qfk = value; }
        }
    }
}
