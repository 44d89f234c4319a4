using System;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Endpoint details
    /// </summary>
    public sealed class WebHookEndpointDetailsDto : WebHookEndpointItemDto
    {
        /// <summary>
        /// TenantID
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Endpoint masked secret. This is used for displaying in UI
        /// </summary>
        public string MaskedSecret { get; set; }

        /// <summary>
        /// Secret last update timestamp
        /// </summary>
        public DateTime SecretUpdatedOn { get; set; }

        /// <summary>
        /// Endpoint Secret. This is used for `Authorization` header which is
        /// constructed like this:
        /// `Authorization: TM-Hook-V1 Secret:{{This Secret}}`
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// Endpoint authentication details
        /// </summary>
        public EndpointAuthenticationDto EndpointAuthentication { get; set; }
    }
}
