using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// One acknowledgment, pairing a message id with the signal sent for it.
  /// </summary>
  [DataContract]
  internal sealed class WebHookMessageAcknowledgmentDto
  {
        private string qew;

        private string qex;

    public WebHookMessageAcknowledgmentDto()
    {
    }

    [DataMember(Name = "messageId")]
    public string MessageId
    {
            get { return this.qew; }

            set { this.qew = value; }
        }

    [DataMember(Name = "acknowledgmentSignal")]
    public string AcknowledgmentSignal
    {
            get { return this.qex; }

            set { this.qex = value; }
        }
    }
}
