/*
 * Runs a synchronous files lookup for a request, with the result shaped by the supplied paging
 * configuration.
 */
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.FilesLookup;

public interface IFilesLookupUtility
{
    FilesLookupResult Lookup(FilesLookupRequest filesLookupRequest, PagingConfiguration pagingConfiguration, CancellationToken cancellationToken);
}
