using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A web space as it stands on the gateway.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebSpace
    {
        public GatewayWebSpace(GatewayWebSpaceFqn gatewayWebSpaceFqn, string name, string slug, string publicUrl,
            WebSpaceIdentityProvider[] identityProviders, GatewayWebSpaceAppearance appearance,
            WebSpaceDomainRestrictions domainRestriction, WebSpaceAuthentication authentication)
        {
            this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
            this.name = name;
            this.slug = slug;
            this.publicUrl = publicUrl;
            this.identityProviders = identityProviders;
            this.appearance = appearance;
            this.domainRestriction = domainRestriction;
            this.authentication = authentication;
        }

        // ReSharper disable InconsistentNaming
        public GatewayWebSpaceFqn gatewayWebSpaceFqn { get; }

        public string name { get; }

        public string slug { get; }

        public string publicUrl { get; }

        public WebSpaceIdentityProvider[] identityProviders { get; }

        public GatewayWebSpaceAppearance appearance { get; }

        public WebSpaceDomainRestrictions domainRestriction { get; }

        public WebSpaceAuthentication authentication { get; }
        // ReSharper restore InconsistentNaming
    }
}
