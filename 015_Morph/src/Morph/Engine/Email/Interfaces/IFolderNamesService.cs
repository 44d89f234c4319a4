/*
 * Abstracts listing a mailbox's folder names and checking by name whether a folder exists, both
 * asynchronous and cancellable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Engine.Email.Interfaces
{
    public interface IFolderNamesService
    {
        Task<IList<string>> GetAllFolderNames(CancellationToken cancellationToken);

        Task<bool> IsFolderExists(CancellationToken cancellationToken, string folderName);
    }
}
