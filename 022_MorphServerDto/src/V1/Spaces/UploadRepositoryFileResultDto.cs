namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Результат загрузки файла Репозитория
    /// </summary>
    public sealed class UploadRepositoryFileResultDto
    {
        /// <summary>
        /// Путь загруженного файла в <c>cloud://repositories/моя_папка/01fb2981-f4bf-4928-9b66-74b87478ff57.m0</c>
        /// или <c>cloud://repositories/01fb2981-f4bf-4928-9b66-74b87478ff57.m0</c> для Репозитория в корне,
        /// где <c>cloud://repositories/моя_папка</c> - это путь до Репозитория,
        /// <c>01fb2981-f4bf-4928-9b66-74b87478ff57</c> - идентификатор загруженного файла
        /// <c>.m0</c> - расширение файла Морфа.
        /// </summary>
        public string RepositoryFile { get; set; }
    }
}
