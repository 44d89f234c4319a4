/*
 * Internal response that lists one result item per acknowledged web hook message.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  internal sealed class WebHookAcknowledgeMessagesResponseDto
  {
        /// <summary>
        /// Built with new, this starts as an empty array, so a loop over Values needs no null check
        /// in that case.
        /// </summary>
        private WebHookMessageAcknowledgmentResultItemDto[] values =
            new WebHookMessageAcknowledgmentResultItemDto[0];

    public WebHookAcknowledgeMessagesResponseDto()
    {
    }

    [DataMember(Name = "values")]
    public WebHookMessageAcknowledgmentResultItemDto[] Values
    {
            get { return this.values; }

            set { this.values = value; }
        }
    }
}
