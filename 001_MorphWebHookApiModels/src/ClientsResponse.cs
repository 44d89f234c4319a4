/*
 * A paginated list of client records that adds no members to the generic pagination result.
 */
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.WebHook.ApiModels
{
	public class ClientsResponse : PaginationResult<ClientDto> { }
}
