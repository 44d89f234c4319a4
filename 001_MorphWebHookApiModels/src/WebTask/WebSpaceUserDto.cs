/*
 * Stored web space user: the editable fields plus an id, a web space id and a domain-block flag.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class WebSpaceUserDto : UpdateWebSpaceUserDto
    {
        public string Id { get; set; }
        
        public string WebSpaceId { get; set; }

        public bool IsBlockedByDomain { get; set; }
    }
}
