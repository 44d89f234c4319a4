/*
 * Opens server-side datasets as streams for data drivers, in two forms: a static dataset chosen by
 * catalog item and file path, and the dataset behind a board section. Each public method passes a
 * lambda, the caller's token, the DownloadDataForDataDriver operation type and an existing session
 * to a WrappedWithSession overload. The lambda calls restAdapter with the shared
 * protectionOtpToken and the TriggerOnDataDownloadProgress callback, then maps the fetch result
 * with MapOrFail.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Catalog;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk;

public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
{
    async Task<Microsoft.FSharp.Core.FSharpResult<T, Exception>> WrappedWithSession<T>(
        Func<ApiSession, CancellationToken, Task<Microsoft.FSharp.Core.FSharpResult<T, Exception>>> codeToWrap, CancellationToken cancellationToken, Morph.Server.Sdk.Model.InternalModels.OperationType operationType,
        ApiSession session)
    {
        // The null check sits outside the try, so a missing session surfaces as a thrown
        // ArgumentNullException instead of an Error result.
        if(session==null)
            throw new ArgumentNullException(nameof(session));
        try
        {
            // The type argument makes this call bind to a different WrappedWithSession overload,
            // not to this method recursively.
            var result = await WrappedWithSession<Microsoft.FSharp.Core.FSharpResult<T, Exception>>(codeToWrap, cancellationToken, operationType, session);
            // Folds both outcomes into one F# result: a success value becomes Ok and an exception
            // becomes Error.
            return result.Either<T, Exception, Microsoft.FSharp.Core.FSharpResult<T, Exception>>(
                f => Microsoft.FSharp.Core.FSharpResult<T, Exception>.NewOk(f),
                f => Microsoft.FSharp.Core.FSharpResult<T, Exception>.NewError(f));
        }catch(Exception x) when (x is not OperationCanceledException)
        {
            // Any other failure is returned as Error rather than thrown, but cancellation still
            // propagates to the caller.
            return Microsoft.FSharp.Core.FSharpResult<T, Exception>.NewError(x);
        }
    }

    /// <summary>
    /// Loads an existing static dataset and returns the dataset data ready for streaming.
    /// </summary>
    /// <param name="session"></param>
    /// <param name="spaceName"></param>
    /// <param name="filePath"></param>
    /// <param name="catalogItem"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public Task<StaticDatasetStreamingData> OpenStaticDatasetStreamingAsync(ApiSession session, string spaceName, string filePath, CatalogItem catalogItem, CancellationToken cancellationToken) =>
        WrappedWithSession(async (session, token) =>
            {
                // The last-modified value is read before the stream is fetched and is stored on
                // the returned data.
                var lastModified = await restAdapter.GetCatalogItemLastModifiedAsync(session, spaceName, protectionOtpToken, catalogItem, cancellationToken);
                // Requests the stream by file path and the item's full catalog path, with its
                // result type converted to the name the server expects.
                var fetchResult = await restAdapter.GetStaticDatasetStreamAsync(session, spaceName, protectionOtpToken, filePath, catalogItem.FullPath,
                    CatalogDtoMapper.GetResultTypeName(catalogItem.ResultType),
                    TriggerOnDataDownloadProgress,
                    token);
                // The response is wrapped in an already-completed task, and no table model is
                // attached.
                return MapOrFail(fetchResult, f => new StaticDatasetStreamingData(f.Response,
                    responseTask: Task.FromResult(f.Response),
                    resultType: catalogItem.ResultType,
                    tableModel: null) { LastModified = lastModified });
            },
            cancellationToken, OperationType.DownloadDataForDataDriver, session);

    /// <summary>
    /// Downloads the dataset of a board section as a stream
    /// </summary>
    /// <param name="session"></param>
    /// <param name="spaceName"></param>
    /// <param name="boardId"></param>
    /// <param name="sectionId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public Task<ServerStreamingData> OpenSectionDatasetStreamingAsync(ApiSession session, string spaceName, Guid boardId, Guid sectionId, CancellationToken cancellationToken) =>
        WrappedWithSession(async (session, cancellationToken) =>
            {
                var fetchResult = await restAdapter.GetSectionDatasetStreamAsync(session, spaceName, protectionOtpToken, boardId, sectionId, TriggerOnDataDownloadProgress, cancellationToken);
                // Unlike the static dataset path, no last-modified value is read, and the response
                // is mapped by CreateServerStreamAlternate.
                return MapOrFail(fetchResult, CreateServerStreamAlternate);
            },
            cancellationToken, OperationType.DownloadDataForDataDriver, session);
}
