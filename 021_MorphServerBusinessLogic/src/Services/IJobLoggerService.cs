using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// представляет сервис ведения лога исполнения задач.
    /// </summary>
    public interface IJobLoggerService
    {
        /// <summary>
        /// возвращает логгер для конкретной задачи. 
        /// </summary>
        ILogger GetTaskLogger(IServerSpace serverSpace, ServerJob serverJob);

        /// <summary>
        /// сбрасывает логгинг на диск с сервера.
        /// </summary>
        void Flush();

        /// <summary>
        /// очищает лог для задачи.
        /// </summary>
        void DeleteTaskLogs(IServerSpace space, ServerJob job);
    }
}
