/*
 * Runs a request through the injected API middlewares in ascending Order, then executes the first
 * action result any of them returns. Once a middleware has produced a result, each later
 * middleware gets a bypass call instead of a process call. After the loop the request body is
 * recorded in the transaction details, but only as text when the body stream can supply a shadow
 * copy. The chosen result then writes the response.
 */
using System;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;

public class CustomApiMiddlewarePipelineExecutor : ICustomApiMiddlewarePipelineExecutor
{
    private readonly IHttpStreamCopierAdapter _httpStreamCopierAdapter;
    private readonly ICustomApiServerMiddleware[] _orderedList;
    private readonly int _orderedListLength;

    /// <summary>
    /// Duplicate Order values are rejected so the order is fixed; two middlewares both with Order
    /// 10 would throw here. The sorted array is built once, so the middleware set cannot change
    /// after construction.
    /// </summary>
    public CustomApiMiddlewarePipelineExecutor(IHttpStreamCopierAdapter httpStreamCopierAdapter, IEnumerable<ICustomApiServerMiddleware> apiMiddlewares)
    {
        _httpStreamCopierAdapter = httpStreamCopierAdapter;
        var apiMiddlewaresArray = apiMiddlewares as ICustomApiServerMiddleware[] ?? apiMiddlewares.ToArray();
        //guarantee uniqueness
        var dupes = apiMiddlewaresArray.GroupBy(x => x.Order).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
        if (dupes.Count() > 0)
        {
            //in the future it might be possible to have randomized middlewares, but right now they need a unique order
            throw new Exception("CustomApiMiddlewarePipelineExecutor: duplicated Order values in ICustomApiServerMiddleware");
        }
        _orderedList = apiMiddlewaresArray.OrderBy(x => x.Order).ToArray();
        _orderedListLength = _orderedList.Length;
    }

    public async Task ExecuteAsync(ApiServerContext context, CancellationToken cancellationToken)
    {

        IApiServerActionResult? firstResult = null;
        for (int i = 0; i < _orderedListLength; i++)
        {
            var item = _orderedList[i];
            // The middleware that returns a result gets no bypass call. Every middleware after it
            // sees firstResult set and takes the else branch.
            if (firstResult == null)
            {
                //execute and get result
                if (await item.ProcessRequestAsync(context, cancellationToken) is IApiServerActionResult customApiServerResult)
                {
                    firstResult = customApiServerResult;
                    continue;
                }           
            }
            else
            {
                //allow to process properly if required
                await item.BypassRequestAsync(context, cancellationToken);
            }
        }
        // Runs after every middleware has been called. It also runs when none returned a result,
        // so the body is still recorded just before the exception below.
        context.ApiServerTransactionDetailsBuilder.SetRequestBody(await GetRequestBodyAsync(context.AdaptedHttpRequest.Body, context.AdaptedHttpRequest.Encoding, cancellationToken));


        if (firstResult != null)
        {
            await firstResult.ExecuteResultAsync(context, cancellationToken);
        }
        else
        {
            // At least one middleware must return a result; an empty middleware list always ends
            // here.
            throw new Exception("ApiServer pipeline didn't return a valid ApiServerResult");
        }        
    }

    /// <summary>
    /// Returns an option only for streams that implement ICanRetrieveShadowCopyAsText, and None for
    /// any other stream. The method is virtual so a subclass can change how the body is read.
    /// </summary>
    protected virtual async Task<FSharpOption<string>> GetRequestBodyAsync(Stream body, Encoding encoding, CancellationToken cancellationToken)
    {
        if (body is null)
        {
            throw new ArgumentNullException(nameof(body));
        }

        if (body is ICanRetrieveShadowCopyAsText canRetrieveShadowCopy)
        {
            return (await canRetrieveShadowCopy.GetShadowCopyAsString(encoding, _httpStreamCopierAdapter)).SomeIfNotNull();
        }

        return FSharpOption<string>.None;
    }
}
