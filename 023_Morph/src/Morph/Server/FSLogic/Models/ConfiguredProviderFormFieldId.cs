using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Identifies form fields of a configured identity provider
    /// </summary>
    [Serializable]
    public enum ConfiguredProviderFormFieldId
    {
        /// <summary>
        /// Starts at 1; zero, the default value, matches no field.
        /// </summary>
        GroupPrincipalName = 1,
        UserPrincipalName = 2
    }
}
