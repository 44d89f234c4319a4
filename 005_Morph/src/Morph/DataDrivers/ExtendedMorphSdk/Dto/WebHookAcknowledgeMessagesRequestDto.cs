/*
 * Internal request body for acknowledging web hook messages. It names the endpoint, carries the
 * endpoint's secret key and a session id, and holds an array of per-message acknowledgments. The
 * caller builds the object, and it is serialized as is; nothing here checks that the array is
 * non-null or non-empty.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookAcknowledgeMessagesRequestDto
  {
        private string webHookEndpointId;

        /// <summary>
        /// Written into the request body like the other members, so the serialized string holds
        /// this key as plain text.
        /// </summary>
        private string webHookSecretKey;

        private WebHookMessageAcknowledgmentDto[] acknowledgments;

        private string sessionId;

    public WebHookAcknowledgeMessagesRequestDto()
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

    [DataMember(Name = "acknowledgments")]
    public WebHookMessageAcknowledgmentDto[] Acknowledgments
    {
            get { return this.acknowledgments; }

            set { this.acknowledgments = value; }
        }

    [DataMember(Name = "sessionId")]
    public string SessionId
    {
            get { return this.sessionId; }

            set { this.sessionId = value; }
        }
    }
}
