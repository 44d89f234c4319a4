/*
 * Internal result for one acknowledged message, pairing its message id with a nested payload that
 * holds the outcome. Items can be matched back to requests by MessageId. Payload stays null if the
 * JSON omits it.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookMessageAcknowledgmentResultItemDto
  {
        private string messageId;

        private WebHookMessageAcknowledgmentResultPayloadDto payload;

    public WebHookMessageAcknowledgmentResultItemDto()
    {
    }

    [DataMember(Name = "messageId")]
    public string MessageId
    {
            get { return this.messageId; }

            set { this.messageId = value; }
        }

    [DataMember(Name = "payload")]
    public WebHookMessageAcknowledgmentResultPayloadDto Payload
    {
            get { return this.payload; }

            set { this.payload = value; }
        }
    }
}
