using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SQL Server authentication type
    ///</summary>
    public enum SqlServerAuthenticationType
    {
        ///<summary>
        /// SQL Server authentication
        ///</summary>
        [Description("SQL Server authentication")]
        SqlServer,

        ///<summary>
        /// Windows authentication
        ///</summary>
        [Description("Integrated Windows authentication")]
        WindowsIntegrated,

        ///<summary>
        /// Azure Active Directory - Integrated
        ///</summary>
        [Description("Azure AD Integrated authentication")]
        AzureAdIntegrated,

        ///<summary>
        /// Azure Active Directory - Password
        ///</summary>
        [Description("Azure AD Password authentication")]
        AzureAdPassword,

        ///<summary>
        /// Azure Active Directory - Interactive
        ///</summary>
        [Description("Azure AD Interactive authentication")]
        AzureAdInteractive,

        ///<summary>
        /// Azure Active Directory - MSI
        ///</summary>
        [Description("Azure Managed Service Identity authentication")]
        AzureManagedServiceIdentity,

        ///<summary>
        /// Azure Service Principal, the same as Azure AD - Password
        ///</summary>
        [Description("Azure Service Principal authentication")]
        AzureServicePrincipal
    }
}
