/*
 * Web space settings: identity, slug and public URL, state, guest and sign-in options, email
 * domain restrictions, description, links and branding.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class WebSpaceDto
    {
        public string Id { get; set; }
        
        public string Name { get; set; }

        public string WelcomeTitle { get; set; }

        public string Slug { get; set; }

        public WebSpaceState State { get; set; }

        public bool EnableGuestUsers { get; set; }

        public AuthenticationModel[] AuthenticationProviders { get; set; }

        /// <summary>
        /// Sets how WhiteListDomains and BlackListDomains are applied; Inactive, Whitelist and
        /// Blacklist are aliases of the same enum values.
        /// </summary>
        public DomanRestrictionModeEnum DomanRestrictionMode { get; set; }

        public DomainRestrictionDto[] WhiteListDomains { get; set; }

        public DomainRestrictionDto[] BlackListDomains { get; set; }

        public TextDto Description { get; set; }

        public SupplementaryURL[] SupplementaryURLs { get; set; }

        public string Logo { get; set; }

        public string ClientId { get; set; }
        
        public string BackgroundColor { get; set; }

        public string PublicUrl { get; set; }
    }
}
