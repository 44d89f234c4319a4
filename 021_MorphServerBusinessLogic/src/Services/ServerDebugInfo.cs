using System;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Отладочная информация о сервере
    /// </summary>
    public class ServerDebugInfo
    {
        /// <summary>
        /// Содержимое
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Дата генерации информации
        /// </summary>
        public DateTime GeneratedOn { get; set; }

        /// <summary>
        /// Если информация отсутствует или повреждена, здесь лежит ошибка
        /// </summary>
        public Exception Exception { get; set; }
    }
}
