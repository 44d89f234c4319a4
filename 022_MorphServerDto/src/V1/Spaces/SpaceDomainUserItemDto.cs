namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Объект, представляющий доменного пользователя в системе контроля доступа к Репозиториям.
    /// </summary>
    public class SpaceDomainUserItemDto : SpaceDomainMemberItemDto
    {
        /// <summary>
        /// Создает экземпляр объекта <see cref="SpaceDomainUserItemDto"/>.
        /// </summary>
        public SpaceDomainUserItemDto() { }
    }
}
