using System;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// представляет одну из фич, которая может быть лицензирована системе.
    /// </summary>
    [Serializable]
    public enum ServerFeature
    {
        /// <summary>
        /// поддержка работы с данными Active Directory / LDAP includes groups, roles, users and membership
        /// </summary>
        ActiveDirectory = 1,

        /// <summary>
        /// поддержка сквозной авторизации
        /// </summary>
        RunAsAccounts = 2
    }
}
