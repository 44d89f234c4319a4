using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    /// <summary>
    /// представляет базовый интерфейс месседж-боксовых сервисов, реализующих асинхронный конвейер потребления уведомлений
    /// об обновлениях состояний.
    /// </summary>
    public interface IMailboxServiceBase<TEvent> 
    {
        /// <summary>
        /// помещает сообщение в очередь.
        /// </summary>
        void Enqueue(TEvent @event);

        /// <summary>
        /// помещает сообщение в очередь, вариант для совместимости с асинхронным кодом.
        /// </summary>
        Task EnqueueAsync(TEvent @event);

        /// <summary>
        /// устанавливает метод для потребления событий.
        /// </summary>
        void SetConsumer(IProgressAsync<TEvent> consumer);
    }
}
