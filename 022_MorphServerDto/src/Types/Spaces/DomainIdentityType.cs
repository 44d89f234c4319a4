namespace Morph.Server.Dto.Types.Spaces
{
    /// <summary>
    /// Тип доменного объекта
    /// </summary>
    public enum DomainIdentityType
    {
        /// <summary>
        /// Пользователь
        /// </summary>
        User = 1,

        /// <summary>
        /// Группа
        /// </summary>
        Group = 2
    }
}
