using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// A queued webhook message with its queue timestamps and captured request.
  /// </summary>
  [DataContract]
  internal sealed class WebHookMessageEnvelopeDto
  {
        private string qfl;

        private string qfm;

        private string qfn;

        private string qfo;

        private string qfp;

        private string qfq;

        private string qfr;

        private WebHookMessageContentDto qfs;

        private string qft;

    public WebHookMessageEnvelopeDto()
    {
    }

    [DataMember(Name = "id")]
    public string Id
    {
            get { return this.qfl; }

            set { this.qfl = value; }
        }

    [DataMember(Name = "clientId")]
    public string ClientId
    {
            get { return this.qfm; }

            set { this.qfm = value; }
        }

    [DataMember(Name = "webHookId")]
    public string WebHookId
    {
            get { return this.qfn; }

            set { this.qfn = value; }
        }

    /// <summary>
    /// Wire name spelled "pubicKeyHash"; it must match the server's JSON exactly, so renaming it
    /// breaks binding.
    /// </summary>
    [DataMember(Name = "pubicKeyHash")]
    public string PubicKeyHash
    {
            get { return this.qfo; }

            set { this.qfo = value; }
        }

    [DataMember(Name = "pushDateTime")]
    public string PushDateTime
    {
            get { return this.qfp; }

            set { this.qfp = value; }
        }

    [DataMember(Name = "popDateTime")]
    public string PopDateTime
    {
            get { return this.qfq; }

            set { this.qfq = value; }
        }

    /// <summary>
    /// Push, pop and handled times stay raw strings; nothing here parses them.
    /// </summary>
    [DataMember(Name = "handledDateTime")]
    public string HandledDateTime
    {
            get { return this.qfr; }

            set { this.qfr = value; }
        }

    [DataMember(Name = "webHookMessageContent")]
    public WebHookMessageContentDto WebHookMessageContent
    {
            get { return this.qfs; }

            set { this.qfs = value; }
        }

    [DataMember(Name = "error")]
    public string Error
    {
            get { return this.qft; }

            set { this.qft = value; }
        }
    }
}
