namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Объект, представляющий доменную группу в системе контроля доступа к Репозиториям.
    /// </summary>
    public class SpaceDomainGroupItemDto : SpaceDomainMemberItemDto
    {
        /// <summary>
        /// Создает экземпляр объекта <see cref="SpaceDomainGroupItemDto"/>.
        /// </summary>
        public SpaceDomainGroupItemDto() { }
    }
}
