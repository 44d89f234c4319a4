/*
 * Internal item that pairs a message id with an acknowledgment signal. An array of these fills the
 * acknowledge request. The signal is free text and is not checked here.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookMessageAcknowledgmentDto
  {
        private string messageId;

        private string acknowledgmentSignal;

    public WebHookMessageAcknowledgmentDto()
    {
    }

    [DataMember(Name = "messageId")]
    public string MessageId
    {
            get { return this.messageId; }

            set { this.messageId = value; }
        }

    [DataMember(Name = "acknowledgmentSignal")]
    public string AcknowledgmentSignal
    {
            get { return this.acknowledgmentSignal; }

            set { this.acknowledgmentSignal = value; }
        }
    }
}
