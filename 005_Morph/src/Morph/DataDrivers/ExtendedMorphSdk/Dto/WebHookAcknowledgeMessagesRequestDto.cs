using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Request to acknowledge webhook messages already fetched for one endpoint.
  /// </summary>
  [DataContract]
  internal sealed class WebHookAcknowledgeMessagesRequestDto
  {
        private string qek;

        private string qel;

        private WebHookMessageAcknowledgmentDto[] qem;

        private string qen;

    public WebHookAcknowledgeMessagesRequestDto()
    {
    }

    [DataMember(Name = "webHookEndpointId")]
    public string WebHookEndpointId
    {
            get { return this.qek; }

            set { this.qek = value; }
        }

    [DataMember(Name = "webHookSecretKey")]
    public string WebHookSecretKey
    {
            get { return this.qel; }

            set { this.qel = value; }
        }

    [DataMember(Name = "acknowledgments")]
    public WebHookMessageAcknowledgmentDto[] Acknowledgments
    {
            get { return this.qem; }

            set { this.qem = value; }
        }

    /// <summary>
    /// Carries the session the messages were fetched under.
    /// </summary>
    [DataMember(Name = "sessionId")]
    public string SessionId
    {
            get { return this.qen; }

            set { this.qen = value; }
        }
    }
}
