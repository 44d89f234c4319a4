using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The reading side of a run's output mailbox: waits for the stream the run leaves there.
    /// </summary>
    public interface IOutputDataStorageMailboxStreamReader
    {
        Task<DisposableContainer<Stream>> GetOutputStream(CancellationToken cancellationToken);
    }
}
