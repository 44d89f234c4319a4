using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Creates a web space on the gateway (the web space sync client sends it): its name, slug, description and
    /// welcome title, the identity providers its users sign in with and the domains it accepts them from.
    /// </summary>
    [Serializable]
    public sealed class CreateGatewayWebSpace
    {
        // ReSharper disable InconsistentNaming
        internal string name;
        internal string slug;
        internal string description;
        internal string welcomeTitle;
        internal WebSpaceIdentityProvider[] authenticationProviders;
        internal WebSpaceDomainRestrictions acceptedDomains;
        // ReSharper restore InconsistentNaming

        public CreateGatewayWebSpace(string name, string slug, string description, string welcomeTitle,
            WebSpaceIdentityProvider[] authenticationProviders, WebSpaceDomainRestrictions acceptedDomains)
        {
            this.name = name;
            this.slug = slug;
            this.description = description;
            this.welcomeTitle = welcomeTitle;
            this.authenticationProviders = authenticationProviders;
            this.acceptedDomains = acceptedDomains;
        }
    }

    /// <summary>
    /// Updates a web space on the gateway: the web space it names and its new name, slug, identity providers and
    /// accepted domains.
    /// </summary>
    [Serializable]
    public sealed class UpdateGatewayWebSpace
    {
        // ReSharper disable InconsistentNaming
        internal GatewayWebSpaceFqn spaceId;
        internal string name;
        internal string slug;
        internal WebSpaceIdentityProvider[] authenticationProviders;
        internal WebSpaceDomainRestrictions acceptedDomains;
        // ReSharper restore InconsistentNaming

        public UpdateGatewayWebSpace(GatewayWebSpaceFqn spaceId, string name, string slug,
            WebSpaceIdentityProvider[] authenticationProviders, WebSpaceDomainRestrictions acceptedDomains)
        {
            this.spaceId = spaceId;
            this.name = name;
            this.slug = slug;
            this.authenticationProviders = authenticationProviders;
            this.acceptedDomains = acceptedDomains;
        }
    }

    /// <summary>
    /// Asks the gateway for the public URL a web space of the given slug would have.
    /// </summary>
    [Serializable]
    public sealed class PreviewWebSpacePublicUrl
    {
        // ReSharper disable once InconsistentNaming
        internal string slug;

        public PreviewWebSpacePublicUrl(string slug)
        {
            this.slug = slug;
        }

        public string Slug => slug;
    }
}
