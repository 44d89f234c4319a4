using Morph.Server.Dto.Types.Spaces;

namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Объект, представляющий участника безопасности в системе контроля доступа к Репозиториям.
    /// </summary>
    public class SpaceDomainMemberItemDto
    {
        /// <summary>
        /// Тип доменного объекта.
        /// </summary>
        public DomainIdentityType DomainIdentityType { get; set; }

        /// <summary>
        /// Комментарий к объекту.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Полное имя доменного объекта.
        /// </summary>
        public string FullyQualifiedName { get; set; }

        /// <summary>
        /// Идентификатор объекта в Сервисе Моделей.
        /// </summary>    
        /// <remarks>
        /// В документации к <see cref="SpaceDomainMemberItemDto"/> сказано, что вместо свойства <see cref="FullyQualifiedName"/>
        /// лучше использовать свойство UniqueIdentity. Однако поговаривают, что такого свойства и в помине нет в принципе в этом классе.
        /// Используем это поле для перенаправления вводимой в Форме информации о пользователях и группах с Morph на 
        /// открытые методы сервиса Sts (api-user-info).
        /// </remarks>
        public string IdentityHandle { get; set; }
    }
}
