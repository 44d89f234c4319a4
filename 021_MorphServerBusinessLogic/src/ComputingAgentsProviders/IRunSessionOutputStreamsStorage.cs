using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// Hands the output streams a run session pushes back (a streamed response column, by its output stream
    /// id) to the request that waits for them.
    /// </summary>
    public interface IRunSessionOutputStreamsStorage
    {
        /// <summary>
        /// Hands the stream to the mailbox of the id and waits until its reader has consumed it; without a
        /// mailbox of that id the stream is dropped.
        /// </summary>
        Task Save(string outputStreamId, Stream stream, CancellationToken cancellationToken);

        bool TryRemove(string outputStreamId);

        RunSessionOutputStreamMailbox CreateMailbox();
    }
}
