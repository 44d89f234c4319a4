namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Метаданные Репозитория
    /// </summary>
    public class RepositoryMetadataDmodel
    {
        /// <summary>
        /// Является ли пароль на Репозитории установленным.
        /// </summary>
        public bool IsProtected { get; set; }
    }
}
