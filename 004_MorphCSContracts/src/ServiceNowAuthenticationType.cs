using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// ServiceNow authentication type
    ///</summary>
    public enum ServiceNowAuthenticationType
    {
        ///<summary>
        /// OAuth2
        ///</summary>
        [Description("OAuth2")]
        OAuth2AuthorizationCode,

        ///<summary>
        /// Basic
        ///</summary>
        [Description("Basic")]
        Basic
    }
}
