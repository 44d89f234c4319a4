/*
 * Internal request body for fetching queued web hook messages. The endpoint is identified by its
 * id, secret key and session id. Limit and PeekOnly are value types, so they are always written to
 * the JSON, even when left at 0 and false.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookGetMessagesRequestDto
  {
        private string webHookEndpointId;

        private string webHookSecretKey;

        /// <summary>
        /// Defaults to 0 when never set, and that 0 is what gets sent. Set it explicitly when a
        /// particular batch size is wanted.
        /// </summary>
        private int limit;

        /// <summary>
        /// False by default. The flag is passed through unchanged; this class does nothing with it.
        /// </summary>
        private bool peekOnly;

        private string sessionId;

    public WebHookGetMessagesRequestDto()
    {
    }

    [DataMember(Name = "webHookEndpointId")]
    public string WebHookEndpointId
    {
            get { return this.webHookEndpointId; }

            set { this.webHookEndpointId = value; }
        }

    [DataMember(Name = "webHookSecretKey")]
    public string WebHookSecretKey
    {
            get { return this.webHookSecretKey; }

            set { this.webHookSecretKey = value; }
        }

    [DataMember(Name = "limit")]
    public int Limit
    {
            get { return this.limit; }

            set { this.limit = value; }
        }

    [DataMember(Name = "peekOnly")]
    public bool PeekOnly
    {
            get { return this.peekOnly; }

            set { this.peekOnly = value; }
        }

    [DataMember(Name = "sessionId")]
    public string SessionId
    {
            get { return this.sessionId; }

            set { this.sessionId = value; }
        }
    }
}
