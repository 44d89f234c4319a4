/*
 * Contract for passing a run session's output stream to a waiting reader through token-keyed
 * mailboxes, and for removing and dropping those mailboxes.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public interface IRunSessionOutputDataStorage
    {
        Task<string> Save(string id, Stream stream, CancellationToken cancellationToken);

        bool TryRemove(string outputDataToken);

        OutputDataStorageMailbox CreatePartialResultMailbox();

        Task Drop(string outputDataToken, string reason);
    }
}
