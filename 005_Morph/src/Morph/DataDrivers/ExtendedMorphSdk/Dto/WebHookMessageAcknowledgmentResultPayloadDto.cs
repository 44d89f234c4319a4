/*
 * Internal outcome of acknowledging a single message: a result string, a message text and an
 * integer code. Code is a value type, so it reads as 0 when the JSON omits it and is always
 * written on serialization.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookMessageAcknowledgmentResultPayloadDto
  {
        private string acknowledgmentResult;

        private string message;

        private int code;

    public WebHookMessageAcknowledgmentResultPayloadDto()
    {
    }

    [DataMember(Name = "acknowledgmentResult")]
    public string AcknowledgmentResult
    {
            get { return this.acknowledgmentResult; }

            set { this.acknowledgmentResult = value; }
        }

    [DataMember(Name = "message")]
    public string Message
    {
            get { return this.message; }

            set { this.message = value; }
        }

    [DataMember(Name = "code")]
    public int Code
    {
            get { return this.code; }

            set { this.code = value; }
        }
    }
}
