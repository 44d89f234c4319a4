using Morph.Server.FSLogic.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// File retrieval whose content comes from a stream factory set through OnGetResult, with an
    /// optional hook set through OnBeforeConsume that runs before each read. The constructor fixes
    /// the content type to octet-stream, takes the length from the caller and leaves the last-write
    /// time unknown. GetResultStream runs the hook, calls the factory synchronously and wraps the
    /// stream in a completed task. ToResultContainer packages that stream with the name and length.
    /// OnGetResult must be called first, or the factory call throws.
    /// </summary>
    public class RemoteStaticFileRetrieval : IFileRetrieval
    {
        public long? ContentLength { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public DateTime? LastWriteTimeUtc { get; set; }
        public bool NoTracking { get; private set; }

        private Func<Stream> _resultFactory;

        /// <summary>
        /// A no-op default lets GetResultStream call the hook without a null check; OnBeforeConsume
        /// replaces it rather than chaining.
        /// </summary>
        private Action<RemoteStaticFileRetrieval> _onBeforeConsume = _ => {};

        public RemoteStaticFileRetrieval(string fileName, long? pushLength)
        {
            ContentLength = pushLength;
            FileName = fileName;
            ContentType = "application/octet-stream";
            LastWriteTimeUtc = null;
        }

        public Task<Stream> GetResultStream(CancellationToken token)
        {
            _onBeforeConsume(this);
            // The factory runs on every call, and the cancellation token is not consulted.
            return Task.FromResult(_resultFactory());
        }

        public IFileRetrieval DontTrack()
        {
            // Only sets the flag and returns the same instance, so it can be chained.
            NoTracking = true;
            return this;
        }

        public async Task<IResultContainer> ToResultContainer(CancellationToken token)
        {
            return new ServerFileContainer(await GetResultStream(token), FileName, ContentLength);
        }

        public RemoteStaticFileRetrieval OnGetResult(Func<Stream> resultFactory)
        {
            _resultFactory = resultFactory;
            return this;
        }

        public RemoteStaticFileRetrieval OnBeforeConsume(Action<RemoteStaticFileRetrieval> action)
        {
            _onBeforeConsume = action;
            return this;
        }

        /// <summary>
        /// Holds no resources; any stream the factory returns belongs to the caller or the
        /// container.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
