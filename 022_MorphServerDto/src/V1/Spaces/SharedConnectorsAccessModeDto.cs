namespace Morph.Server.Dto.V1.Spaces
{
    public class SharedConnectorsAccessModeDto
    {
        /// <summary>
        /// Режим доступа к Подключениям в Репозитории для подключения из Компонента Морф
        /// </summary>
        public RepositoryAccessForDesktopDto RepositoryAccessForDesktop { get; set; }

        /// <summary>
        /// Reported separately from RepositoryAccessForDesktop, which keeps its own
        /// Disabled/ReadOnly/FullAccess value.
        /// </summary>
        public bool CopyingAllowed { get; set; }
    }
}
