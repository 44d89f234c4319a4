/*
 * Two SharePoint trigger configurations that share site, list and token fields. The second adds a
 * folder path, an extension filter and a subfolder flag. Each constructor sets Discriminator to
 * its own class name, so the value held on the base WebHookConfigDto identifies the concrete
 * class.
 */
namespace Morph.WebHook.ApiModels
{
    public class SharePointListTriggerConfigDto: WebHookConfigDto
    {
        public SharePointListTriggerConfigDto()
        {
            Discriminator = nameof(SharePointListTriggerConfigDto);
        }
        
        public string SiteUrl { get; set; }
        public string ListName { get; set; }
        public string ListId { get; set; }
        
        public string RefreshToken { get; set; }
        public string InitialAccessToken { get; set; }
    }

    public class SharePointTriggerConfigDto : WebHookConfigDto
    {
        public SharePointTriggerConfigDto()
        {
            Discriminator = nameof(SharePointTriggerConfigDto);
        }

        public string SiteUrl { get; set; }
        public string ListName { get; set; }
        public string ListId { get; set; }
        
        public string RefreshToken { get; set; }
        public string InitialAccessToken { get; set; }
        
        public string FolderPath { get; set; }
        
        public string[] Extensions { get; set; }

        public bool IncludeSubfolders { get; set; }
    }
}
