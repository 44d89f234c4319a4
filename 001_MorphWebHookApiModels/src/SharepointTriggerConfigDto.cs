namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// SharePoint trigger configuration
    /// </summary>
    public class SharepointTriggerConfigDto : WebHookConfigDto
    {
        /// <summary>
        /// Init
        /// </summary>
        public SharepointTriggerConfigDto()
        {
            // Tag equals the class name, so renaming the class changes the stored discriminator
            // value.
            Discriminator = nameof(SharepointTriggerConfigDto);
        }
    }
}
