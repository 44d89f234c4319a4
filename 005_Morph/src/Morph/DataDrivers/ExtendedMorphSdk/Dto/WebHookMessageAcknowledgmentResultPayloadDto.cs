using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Server verdict on one acknowledgment: result text, message and numeric code.
  /// </summary>
  [DataContract]
  internal sealed class WebHookMessageAcknowledgmentResultPayloadDto
  {
        private string qfa;

        private string qfb;

        private int qfc;

    public WebHookMessageAcknowledgmentResultPayloadDto()
    {
    }

    [DataMember(Name = "acknowledgmentResult")]
    public string AcknowledgmentResult
    {
            get { return this.qfa; }

            set { this.qfa = value; }
        }

    [DataMember(Name = "message")]
    public string Message
    {
            get { return this.qfb; }

            set { this.qfb = value; }
        }

    /// <summary>
    /// Plain int, so a missing code deserializes as zero.
    /// </summary>
    [DataMember(Name = "code")]
    public int Code
    {
            get { return this.qfc; }

            set { this.qfc = value; }
        }
    }
}
