using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Method to sign in
    ///</summary>
    public enum TableauSignInMethod
    {
        ///<summary>
        /// User name and password
        ///</summary>
        [Description("User name and password")]
        UsernamePassword,

        /// <summary>
        /// Access token
        /// </summary>
        [Description("Personal access token (PAT)")]
        PAT
    }
}
