using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SharePoint authentication flows
    ///</summary>
    public enum SharePointAuthFlow
    {
        ///<summary>
        /// Windows
        ///</summary>
        [Description("Windows integrated (on-prem only)")]
        WindowsCredentials,

        ///<summary>
        /// Basic
        ///</summary>
        [Description("Basic authentication")]
        Basic,

        ///<summary>
        /// Modern
        ///</summary>
        [Description("Multi-factor authentication")]
        MFA,

        ///<summary>
        /// Application Secret
        ///</summary>
        [Description("Client credentials / Application secrets")]
        ApplicationSecret
    }
}
