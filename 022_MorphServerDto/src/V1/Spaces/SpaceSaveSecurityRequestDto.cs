using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceSaveSecurityRequestDto
    {
        /// <summary>
        /// Defaults to an empty string, so it is never null unless a caller sets it to null.
        /// </summary>
        public string WebFilesAccesMode { get; set; } = string.Empty;

        /// <summary>
        /// Настройки доступности Задач
        /// </summary>
        public TaskAccessModeDto TaskAccess { get; set; }

        /// <summary>
        /// Доступ к Подключениям Репозитория 
        /// </summary>
        public SharedConnectorsAccessModeDto SharedConnectorsAccess { get; set; } = new SharedConnectorsAccessModeDto();

        /// <summary>
        /// Права рядовых пользователей, для которых установлен Профиль Репозитория.
        /// </summary>
        public ConsumerSpaceRegularUsersAccessModeDto ConsumerSpaceRegularUsersAccessMode { get; set; }

        /// <summary>
        /// Chooses which of Password or DomainMembers is relevant for the saved settings.
        /// </summary>
        public SpaceAccessRestrictionDto AccessRestriction { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add members without checking for null.
        /// </summary>
        public List<SpaceDomainMemberItemDto> DomainMembers { get; set; } = new List<SpaceDomainMemberItemDto>();
    }
}
