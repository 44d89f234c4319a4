using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// A file about to be handed to a client: what is known of it, and its content on demand.
    /// Disposing it releases what the retrieval holds.
    /// </summary>
    public interface IFileRetrieval : IDisposable
    {
        long? ContentLength { get; }

        string FileName { get; }

        string ContentType { get; }

        DateTime? LastWriteTimeUtc { get; }

        /// <summary>
        /// True once DontTrack was called; the retrieval's hooks read it.
        /// </summary>
        bool NoTracking { get; }

        Task<Stream> GetResultStream(CancellationToken token);

        IFileRetrieval DontTrack();

        Task<IResultContainer> ToResultContainer(CancellationToken token);
    }
}
