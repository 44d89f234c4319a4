/*
 * Internal wrapper around one queued web hook message. It holds an id, client and web hook ids, a
 * key hash, push, pop and handled times, the message content and an error string. Arrays of these
 * come back in the get-messages response. All times are plain strings, so any ordering or age
 * comparison needs parsing first. Missing members stay null after reading.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookMessageEnvelopeDto
  {
        private string id;

        private string clientId;

        private string webHookId;

        /// <summary>
        /// The JSON member name is exactly pubicKeyHash. Changing the Name in the attribute would
        /// stop this value from being read from incoming JSON.
        /// </summary>
        private string pubicKeyHash;

        /// <summary>
        /// The content object has a member of the same name, so a push time can appear at both
        /// levels.
        /// </summary>
        private string pushDateTime;

        private string popDateTime;

        private string handledDateTime;

        private WebHookMessageContentDto webHookMessageContent;

        /// <summary>
        /// Text carried with the envelope; null when the JSON has no error member.
        /// </summary>
        private string error;

    public WebHookMessageEnvelopeDto()
    {
    }

    [DataMember(Name = "id")]
    public string Id
    {
            get { return this.id; }

            set { this.id = value; }
        }

    [DataMember(Name = "clientId")]
    public string ClientId
    {
            get { return this.clientId; }

            set { this.clientId = value; }
        }

    [DataMember(Name = "webHookId")]
    public string WebHookId
    {
            get { return this.webHookId; }

            set { this.webHookId = value; }
        }

    [DataMember(Name = "pubicKeyHash")]
    public string PubicKeyHash
    {
            get { return this.pubicKeyHash; }

            set { this.pubicKeyHash = value; }
        }

    [DataMember(Name = "pushDateTime")]
    public string PushDateTime
    {
            get { return this.pushDateTime; }

            set { this.pushDateTime = value; }
        }

    [DataMember(Name = "popDateTime")]
    public string PopDateTime
    {
            get { return this.popDateTime; }

            set { this.popDateTime = value; }
        }

    [DataMember(Name = "handledDateTime")]
    public string HandledDateTime
    {
            get { return this.handledDateTime; }

            set { this.handledDateTime = value; }
        }

    [DataMember(Name = "webHookMessageContent")]
    public WebHookMessageContentDto WebHookMessageContent
    {
            get { return this.webHookMessageContent; }

            set { this.webHookMessageContent = value; }
        }

    [DataMember(Name = "error")]
    public string Error
    {
            get { return this.error; }

            set { this.error = value; }
        }
    }
}
