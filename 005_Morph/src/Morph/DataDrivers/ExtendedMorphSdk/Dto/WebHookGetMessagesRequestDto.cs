using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Request to fetch queued webhook messages for one endpoint.
  /// </summary>
  [DataContract]
  internal sealed class WebHookGetMessagesRequestDto
  {
        private string qep;

        private string qeq;

        private int qer;

        private bool qes;

        private string qet;

    public WebHookGetMessagesRequestDto()
    {
    }

    [DataMember(Name = "webHookEndpointId")]
    public string WebHookEndpointId
    {
            get { return this.qep; }

            set { this.qep = value; }
        }

    [DataMember(Name = "webHookSecretKey")]
    public string WebHookSecretKey
    {
            get { return this.qeq; }

            set { this.qeq = value; }
        }

    /// <summary>
    /// Maximum number of messages asked for in one call.
    /// </summary>
    [DataMember(Name = "limit")]
    public int Limit
    {
            get { return this.qer; }

            set { this.qer = value; }
        }

    /// <summary>
    /// When true the messages are asked for without being popped from the queue.
    /// </summary>
    [DataMember(Name = "peekOnly")]
    public bool PeekOnly
    {
            get { return this.qes; }

            set { this.qes = value; }
        }

    [DataMember(Name = "sessionId")]
    public string SessionId
    {
            get { return this.qet; }

            set { this.qet = value; }
        }
    }
}
