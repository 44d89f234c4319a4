/*
 * Implements the workspace operations by mapping each one to an HTTP verb and a path under
 * /api/1.1/workspace. Sending the request and reading the response are handed to the inherited
 * Get, Post, Put and Delete helpers. No call adds query parameters or extra headers.
 */
using System;
using System.Net.Http;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.WebHook.Client
{
	public class WorkspaceClient : SignedMessageClient, IWorkspaceClient
	{
		/// <summary>
		/// All three dependencies go straight to the base class, which makes the requests.
		/// </summary>
		public WorkspaceClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
			: base(connectionConfiguration, credentials, httpClient)
		{
		}

		public async Task<PaginationResult<WorkspaceDto>> GetAllByClient(CancellationToken cancellationToken)
		{
			// No paging parameters are sent, so the listing uses whatever page the server returns
			// by default.
			return await GetAsync<PaginationResult<WorkspaceDto>>($"/api/1.1/workspace", queryParams: null, cancellationToken, additionalHeaders: null);
		}

		public async Task<WorkspaceDto> Create(WorkspaceDto dto, CancellationToken cancellationToken)
		{
			var request = dto;
			return await PostAsync<WorkspaceDto, WorkspaceDto>($"/api/1.1/workspace", request, queryParams: null, cancellationToken, additionalHeaders: null);
		}

		public async Task<WorkspaceDto> Update(WorkspaceDto dto, CancellationToken cancellationToken)
		{
			var request = dto;
			// The path takes its id from the dto itself, so a null Id gives "/api/1.1/workspace/"
			// with nothing after the slash.
			return await PutAsync<WorkspaceDto, WorkspaceDto>($"/api/1.1/workspace/{dto.Id}", request, queryParams: null, cancellationToken, additionalHeaders: null);
		}

		public async Task<WorkspaceDto> Deactivate(string id, CancellationToken cancellationToken)
		{
			// Deactivation is a POST to the deactivate sub-path whose body is the default value of
			// NoContentRequest.
			var request = default(NoContentRequest);
			return await PostAsync<NoContentRequest, WorkspaceDto>($"/api/1.1/workspace/{id}/deactivate", request, queryParams: null, cancellationToken, additionalHeaders: null);
		}

		public async Task Delete(string id, CancellationToken cancellationToken)
		{
			// The NoContentResult is read and then thrown away, so callers only learn whether the
			// call succeeded or threw.
			await DeleteAsync<NoContentResult>($"/api/1.1/workspace/{id}", queryParams: null, cancellationToken, additionalHeaders: null);
		}

		public async Task<WorkspaceDto> GetById(string id, CancellationToken cancellationToken)
		{
			var result = await GetAsync<WorkspaceDto>($"/api/1.1/workspace/{id}", queryParams: null, cancellationToken, additionalHeaders: null);

			return result;
		}
	}
}
