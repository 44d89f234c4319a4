using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Messages returned by a fetch, plus the server's pop outcome as a raw string.
  /// </summary>
  [DataContract]
  internal sealed class WebHookGetMessagesResponseDto
  {
        private WebHookMessageEnvelopeDto[] qeu;

        private string qev;

    public WebHookGetMessagesResponseDto()
    {
    }

    [DataMember(Name = "values")]
    public WebHookMessageEnvelopeDto[] Values
    {
            get { return this.qeu; }

            set { this.qeu = value; }
        }

    [DataMember(Name = "popResult")]
    public string PopResult
    {
            get { return this.qev; }

            set { this.qev = value; }
        }
    }
}
