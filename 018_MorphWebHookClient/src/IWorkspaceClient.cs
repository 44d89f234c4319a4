/*
 * Declares the asynchronous workspace operations a client offers: listing all of them, creating,
 * updating, deactivating, deleting and fetching one by id. Each operation takes a cancellation
 * token.
 */
using Morph.WebHook.ApiModels.WebTask;
using System.Threading;
using System.Threading.Tasks;
using Morph.WebHook.ApiModels;

namespace Morph.WebHook.Client
{
	public interface IWorkspaceClient
	{
		Task<PaginationResult<WorkspaceDto>> GetAllByClient(CancellationToken cancellationToken);

		Task<WorkspaceDto> Create(WorkspaceDto dto, CancellationToken cancellationToken);

		Task<WorkspaceDto> Update(WorkspaceDto dto, CancellationToken cancellationToken);

		/// <summary>
		/// Deactivation returns the resulting workspace, while Delete returns nothing.
		/// </summary>
		Task<WorkspaceDto> Deactivate(string id, CancellationToken cancellationToken);

		Task Delete(string id, CancellationToken cancellationToken);

		Task<WorkspaceDto> GetById(string id, CancellationToken cancellationToken);
	}
}
