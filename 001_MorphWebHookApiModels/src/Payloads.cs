/*
 * Trigger payloads for Dropbox and SharePoint; each constructor stamps its own Type tag, and each
 * class adds the account id of its source.
 */
namespace Morph.WebHook.ApiModels
{
    public class DropboxTriggerPayload: MessagePayload
    {
        public DropboxTriggerPayload()
        {
            Type = "DropboxTriggerPayload";
        }

        public string DropboxAccountId { get; set; }
    }

    public class SharepointTriggerPayload : MessagePayload
    {
        public SharepointTriggerPayload()
        {
            Type = "SharepointTriggerPayload";
        }

        public string SharepointAccountId { get; set; }
    }
}
