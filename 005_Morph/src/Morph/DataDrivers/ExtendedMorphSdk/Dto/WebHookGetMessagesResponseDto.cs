/*
 * Internal response for a message fetch: an array of message envelopes plus a PopResult string.
 * Unlike the acknowledgment response, Values has no initializer, so it can be null when the JSON
 * omits it.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookGetMessagesResponseDto
  {
        private WebHookMessageEnvelopeDto[] values;

        private string popResult;

    public WebHookGetMessagesResponseDto()
    {
    }

    [DataMember(Name = "values")]
    public WebHookMessageEnvelopeDto[] Values
    {
            get { return this.values; }

            set { this.values = value; }
        }

    [DataMember(Name = "popResult")]
    public string PopResult
    {
            get { return this.popResult; }

            set { this.popResult = value; }
        }
    }
}
