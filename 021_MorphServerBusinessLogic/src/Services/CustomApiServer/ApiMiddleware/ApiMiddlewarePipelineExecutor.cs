/*
 * Runs the registered custom API middlewares in ascending Order, and the first one that yields an
 * action result decides the response. Every later middleware is still called, but through its
 * bypass path instead of normal processing. After the loop the request body is read as text and
 * recorded on the context's transaction details builder, and only then is the chosen result
 * executed. If no middleware produced a result, an exception is thrown after the body has already
 * been recorded.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
using System.Text;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;

public class ApiMiddlewarePipelineExecutor : IApiMiddlewarePipelineExecutor {
   private readonly IHttpStreamCopierAdapter _httpStreamCopierAdapter;
   private readonly ICustomApiServerMiddleware[] _orderedList;
   private readonly int _orderedListLength;

   public ApiMiddlewarePipelineExecutor(IHttpStreamCopierAdapter httpStreamCopierAdapter,
      IEnumerable<ICustomApiServerMiddleware> apiMiddlewares) {
      _httpStreamCopierAdapter = httpStreamCopierAdapter;

      // Reuses the sequence when it is already an array; otherwise it is materialized once, so the
      // grouping and the sorting below don't enumerate the source twice.
      var apiMiddlewaresArray = apiMiddlewares as ICustomApiServerMiddleware[] ?? [.. apiMiddlewares];
      var duplicatedOrder = apiMiddlewaresArray
         .GroupBy(x => x.Order)
         .Where(g => g.Count() > 1)
         .Select(y => y.Key)
         .ToList();
      // Order values must be unique: if two middlewares both had Order 10, their relative position
      // would be ambiguous, so construction fails.
      if (duplicatedOrder.Count > 0) {
         throw new Exception("ApiMiddlewarePipelineExecutor: duplicated Order values in ICustomApiServerMiddleware");
      }

      _orderedList = [.. apiMiddlewaresArray.OrderBy(x => x.Order)];
      _orderedListLength = _orderedList.Length;
   }

   public async Task ExecuteAsync(ApiServerContext context, CancellationToken cancellationToken) {
      IApiServerActionResult firstResult = null;

      for (var i = 0; i < _orderedListLength; i++) {
         var middleware = _orderedList[i];
         // Only a returned IApiServerActionResult ends normal processing; any other return value,
         // such as the context itself, lets the next middleware run ProcessRequestAsync.
         if (firstResult is null) {
            if (await middleware.ProcessRequestAsync(context, cancellationToken) is IApiServerActionResult
                apiServerActionResult) {
               firstResult = apiServerActionResult;
            }
         }
         else {
            await middleware.BypassRequestAsync(context, cancellationToken);
         }
      }

      // Runs whether or not a result was found, so the body is recorded even on the failure path
      // below.
      var fsharpOption = await GetRequestBodyAsync(context.AdaptedHttpRequest.Body, context.AdaptedHttpRequest.Encoding);
      context.ApiServerTransactionDetailsBuilder.SetRequestBody(fsharpOption);

      if (firstResult is not null) {
         await firstResult.ExecuteResultAsync(context, cancellationToken);
      }
      else {
         throw new Exception("ApiServer pipeline didn't return a valid ApiServerResult");
      }
   }

   protected virtual async Task<FSharpOption<string>> GetRequestBodyAsync(Stream body, Encoding encoding) {
      _ = body ?? throw new ArgumentNullException(nameof(body));

      // A stream that does not implement ICanRetrieveShadowCopyAsText falls through to None, so
      // its body is not read.
      switch (body) {
         case ICanRetrieveShadowCopyAsText copyToStream: {
            var bodyAsString =
               await copyToStream.GetShadowCopyAsString(encoding, _httpStreamCopierAdapter);
            return bodyAsString.SomeIfNotNull();
         }
      }

      return FSharpOption<string>.None;
   }
}
