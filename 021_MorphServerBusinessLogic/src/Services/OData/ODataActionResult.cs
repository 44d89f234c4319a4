/*
 * Writes an already serialized OData payload as a 200 response with an OData-Version 4.0 header,
 * the given content type and an exact Content-Length, then marks the API transaction as
 * successful.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.OData;

public class ODataActionResult : IApiServerActionResult
{
	private readonly byte[] _content;
	private readonly string _contentType;

	public ODataActionResult(byte[] content, string contentType)
	{
		_content = content;
		_contentType = contentType;
	}

	public async Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
	{
		var response = context.AdaptedHttpResponse;
		response.StatusCode = 200;
		response.SetHeader("OData-Version", "4.0");
		response.ContentType = _contentType;
		response.ContentLength = _content.Length;
		// The transaction is marked successful only after the whole body write completes; a failed
		// or cancelled write throws before that point.
		await response.Body.WriteAsync(_content, cancellationToken);

		// Set transaction result
		context.ApiServerTransactionDetailsBuilder.TrySetResultType(ApiTransactionResult.Success);
	}
}
