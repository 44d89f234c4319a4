using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Acknowledgment outcome for one message, matched to the request by MessageId.
  /// </summary>
  [DataContract]
  internal sealed class WebHookMessageAcknowledgmentResultItemDto
  {
        private string qey;

        private WebHookMessageAcknowledgmentResultPayloadDto qez;

    public WebHookMessageAcknowledgmentResultItemDto()
    {
    }

    [DataMember(Name = "messageId")]
    public string MessageId
    {
            get { return this.qey; }

            set { this.qey = value; }
        }

    [DataMember(Name = "payload")]
    public WebHookMessageAcknowledgmentResultPayloadDto Payload
    {
            get { return this.qez; }

            set { this.qez = value; }
        }
    }
}
