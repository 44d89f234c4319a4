/*
 * Data contract for one identity provider as listed by the server. It carries an ID, a display
 * name, a type string and a flag for long sessions. The nested AuthProviderTypes class supplies
 * named string constants for the type. IdPType is a plain string, so a value outside these
 * constants still deserializes.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Information about a single authentication provider available on the server.
    /// </summary>
    [DataContract]
    public sealed class AuthProviderDto
    {
        [DataMember(Name = "idPId")]
        public string IdPId { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "idPType")]
        public string IdPType { get; set; }

        [DataMember(Name = "canKeepLongSession")]
        public bool CanKeepLongSession { get; set; }

        /// <summary>
        /// Constant strings that IdPType can be compared against with ordinary string equality.
        /// </summary>
        public static class AuthProviderTypes
        {
            public const string Unknown = "Unknown";

            public const string Anonymous = "Anonymous";

            public const string SpacePwd = "SpacePwd";

            public const string InternalIdP = "InternalIdP";

            public const string RescueLogin = "RescueLogin";

            public const string AdSeamlessIdP = "AdSeamlessIdP";

            public const string EntraIdP = "EntraIdP";

            public const string OpenId = "OpenId";

            public const string OAuth2 = "OAuth2";

            public const string Saml = "Saml";

            public const string AzureAd = "AzureAd";
        }
    }
}
