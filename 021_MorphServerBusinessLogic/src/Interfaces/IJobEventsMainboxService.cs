using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// представляет месседж-боксовый сервис классификации событий о запусках задач,
    /// реализующий асинхронное потребление событий из очереди.
    /// </summary>
    public interface IJobEventsMainboxService
    {
        /// <summary>
        /// помещает факт падения агента в очередь.
        /// </summary>
        void Enqueue(AgentStoppedEvent agentFailed);

        /// <summary>
        /// помещает событие запуска задачи в очередь.
        /// </summary>
        Task Enqueue(AgentRunSessionReportEvent agentRunSessionReportEvent);

        /// <summary>
        /// подключает метод обработки полученных сообщений.
        /// </summary>
        void SetConsumer(IProgressAsync<AgentEvent> consumer);
    }
}
