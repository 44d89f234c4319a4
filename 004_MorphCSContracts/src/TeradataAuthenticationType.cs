using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Teradata authentication type
    ///</summary>
    public enum TeradataAuthenticationType
    {
        /// <summary>
        /// TD2
        /// </summary>
        [Description("TD2")]
        Td2,
        /// <summary>
        /// Integrated Windows authentication
        /// </summary>
        [Description("Integrated Security")]
        IntegratedSecurity,
        /// <summary>
        /// Spnego authentication
        /// </summary>
        [Description("SPNEGO")]
        Spnego,
        /// <summary>
        /// Ldap authentication
        /// </summary>
        [Description("LDAP")]
        Ldap,
        /// <summary>
        /// Tdnego authentication
        /// </summary>
        [Description("TDNEGO")]
        Tdnego,
        /// <summary>
        /// Browser authentication
        /// </summary>
        [Description("EXTERNALBROWSER")]
        ExternalBrowser,
        /// <summary>
        /// Jwt authentication
        /// </summary>
        [Description("JWT")]
        Jwt
    }
}
