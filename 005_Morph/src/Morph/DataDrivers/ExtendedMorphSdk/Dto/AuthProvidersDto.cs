using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Container for a list of authentication providers.
    /// </summary>
    [DataContract]
    public sealed class AuthProvidersDto
    {
        /// <summary>
        /// No default, so this is null when the reply omits "values".
        /// </summary>
        [DataMember(Name = "values")]
        public AuthProviderDto[] Values { get; set; }
    }
}
