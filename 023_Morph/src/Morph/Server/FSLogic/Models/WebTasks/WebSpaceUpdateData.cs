using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The settings of a web space a user changes: its name, sign-in providers, appearance,
    /// domain restriction and authentication.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceUpdateData
    {
        public WebSpaceUpdateData(string name, WebSpaceIdentityProvider[] identityProviders,
            GatewayWebSpaceAppearance appearance, WebSpaceDomainRestrictions domainRestriction,
            WebSpaceAuthentication authentication)
        {
            this.name = name;
            this.identityProviders = identityProviders;
            this.appearance = appearance;
            this.domainRestriction = domainRestriction;
            this.authentication = authentication;
        }

        // ReSharper disable InconsistentNaming
        public string name { get; }

        public WebSpaceIdentityProvider[] identityProviders { get; }

        public GatewayWebSpaceAppearance appearance { get; }

        public WebSpaceDomainRestrictions domainRestriction { get; }

        public WebSpaceAuthentication authentication { get; }
        // ReSharper restore InconsistentNaming
    }
}
