using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Файл, записанный на файловом сервере
    /// </summary>
    public class ServerFileRetrieval : IFileRetrieval, IDisposable
    {
        /// <summary>
        /// Размер файла в байтах
        /// </summary>
        public long? ContentLength { get; set; }

        /// <summary>
        /// Имя файла на файловом сервере
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Тип контента
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Дата последней записи в файл, в UTC
        /// </summary>
        public DateTime? LastWriteTimeUtc { get; set; }

        /// <summary>
        /// Был ли вызван метод DontTrack
        /// </summary>
        public bool NoTracking { get; private set; }

        /// <summary>
        /// No-op defaults let the retrieval work with no hooks attached; each On... setter replaces
        /// the previous hook rather than chaining it.
        /// </summary>
        private Action<ServerFileRetrieval> _onBeforeConsume = _ => { };
        private Action _onDisposed = () => { };
        /// <summary>
        /// Until OnGetStream is called, GetResultStream returns a faulted task instead of throwing
        /// synchronously.
        /// </summary>
        private Func<Task<Stream>> _streamFactory = () => Task.FromException<Stream>(new InvalidOperationException("Attempt to use un-initialized ServerFileRetrieval"));

        /// <summary>
        /// Создать выборку из локального файла
        /// </summary>
        /// <param name="fileInfo"></param>
        public ServerFileRetrieval(AgentFileInfoBase fileInfo)
        {
            ContentLength = fileInfo.Length;
            FileName = fileInfo.Name;
            ContentType = "application/octet-stream";
            LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
        }

        /// <summary>
        /// Получить поток загрузки
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<Stream> GetResultStream(CancellationToken token)
        {
            // The hook runs before the stream is created and runs on every call, so getting the
            // stream twice fires it twice; if it throws, no stream is opened.
            _onBeforeConsume(this);
            // The cancellation token is not passed to the factory.
            return await _streamFactory();
        }

        /// <summary>
        /// Выполнить операцию не отслеживая её
        /// </summary>
        /// <returns></returns>
        public IFileRetrieval DontTrack()
        {
            // This only sets a flag that the hooks can read; this class does nothing else with it.
            NoTracking = true;
            return this;
        }

        /// <summary>
        /// Преобразует в контейнер локального файла
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<IResultContainer> ToResultContainer(CancellationToken token)
        {
            // The container takes ownership of the stream, while disposing this retrieval only
            // runs the disposal hook.
            return new ServerFileContainer(await GetResultStream(token), FileName, ContentLength);
        }

        /// <summary>
        /// Функция, которая возвращает поток
        /// </summary>
        /// <param name="streamFactory"></param>
        /// <returns></returns>
        public ServerFileRetrieval OnGetStream(Func<Task<Stream>> streamFactory)
        {
            _streamFactory = streamFactory;
            return this;
        }

        /// <summary>
        /// Действие, которое вызывается перед потреблением
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public ServerFileRetrieval OnBeforeConsume(Action<ServerFileRetrieval> action)
        {
            _onBeforeConsume = action;
            return this;
        }

        /// <summary>
        /// Действие, которое нужно выполнить в момент вызова IDisposable.Dispose
        /// </summary>
        /// <param name="action">Выполняемое действие</param>
        /// <returns></returns>
        public ServerFileRetrieval OnDisposed(Action action)
        {
            _onDisposed = action;
            return this;
        }
      
        /// <summary>
        /// Реализация IDisposable
        /// </summary>
        public void Dispose()
        {
            // The hook is swapped for a no-op after it runs, so repeated Dispose calls run it at
            // most once; if it throws, the swap is skipped and a later Dispose runs it again.
            _onDisposed();
            _onDisposed = () => { };
        }
    }
}
