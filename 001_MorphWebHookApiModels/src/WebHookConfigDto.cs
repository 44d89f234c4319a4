/*
 * Base webhook trigger configuration: a Discriminator that names the concrete class, plus who
 * authorized it and when.
 */
using System;

namespace Morph.WebHook.ApiModels
{
    public class WebHookConfigDto
    {
        public string Discriminator { get; set; }

        public DateTime? AuthorizationDateUtc { get; set; }
        
        public string AuthorizedByUserName { get; set; }
        public string AuthorizedByDisplayName { get; set; }
    }
}
