using System;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// тип провайдера авторизации сессии.
    /// </summary>
    [Serializable]
    public enum AuthProviderType
    {
        /// <summary>
        /// анонимый доступ
        /// </summary>
        Anonymous,
        /// <summary>
        /// запароленное рабочее пространство
        /// </summary>
        Space,
        /// <summary>
        /// локальный пользователь
        /// </summary>
        LocalUser,
        /// <summary>
        /// доменный пользователь
        /// </summary>
        WindowsAuthentification
    }
}
