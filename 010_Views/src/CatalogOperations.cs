/*
 * Wraps the server API client's catalog, computation, metric and state calls for WPF views, so
 * each view action becomes one awaited call that returns a plain value or null. Nearly every
 * method follows the same path. It gets or opens the connection for the selected space, calls the
 * client with the selected space name, then unwraps the F# Result. Throwing the ErrorValue lets
 * one catch block handle both server errors and transport exceptions. Failures are reported in one
 * of several ways, depending on the method: an exception dialog on the passed window, optional
 * start, complete and error callbacks, an Error result, or a rethrow. ParseBrush and ApplyIconName
 * at the end do no server work.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Views;

/// <summary>
/// Holds no state of its own. Each call reads the currently selected space id and server link when
/// it runs, so changing the selection between calls sends later calls to the new space.
/// </summary>
internal static class CatalogOperations
{
    /// <summary>
    /// Gets a catalog entity with its metadata by path through Api Server.
    /// Errors are returned inside the result.
    /// </summary>
    public static async Task<FSharpResult<CatalogItemBase, Exception>> GetItemResultAsync(string path, CancellationToken token)
    {
        // A cancellation requested before the call throws OperationCanceledException to the
        // caller. After this check, every failure, including a later cancellation, comes back as
        // an Error result rather than an exception.
        token.ThrowIfCancellationRequested();

        try
        {
            // The space id and the space name are read from ServerLinkManager in two separate
            // calls, so both are expected to describe the same current selection.
            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), token);
            FSharpResult<CatalogItemBase, Exception> result = await conn.ApiClient.CatalogGetEntityWithMetadata(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, path, token);

            return result;
        }
        catch (Exception ex)
        {
            // Wrapping the exception keeps this method's contract: callers match on the result and
            // need no try block for connection or API failures.
            return FSharpResult<CatalogItemBase, Exception>.NewError(ex);
        }
    }

    /// <summary>
    /// Gets a catalog item by id through Api Server, showing any error to the user.
    /// </summary>
    public static async Task<CatalogItem?> GetItemAsync(Guid id, bool optionOne, bool optionTwo, bool optionThree, bool optionFour, Window window)
    {
        // The busy cursor scope declared below is disposed when the try block exits, whether by
        // return or by exception. So by the time the catch shows a dialog, the scope has already
        // ended.
        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            // The four option flags are passed to CatalogGetEntity unchanged. The callback-based
            // getters below pass false for all four.
            FSharpResult<CatalogItemBase, Exception> result = await conn.ApiClient.CatalogGetEntity(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, id, optionOne, optionTwo, optionThree, optionFour, CancellationToken.None);

            if (result.IsOk)
            {
                // The as-cast returns null when the entity is another CatalogItemBase subtype,
                // such as a directory. A null return therefore does not by itself mean the call
                // failed, and no dialog is shown in that case.
                return result.ResultValue as CatalogItem;
            }

            if (result.IsError)
            {
                // Rethrowing the error value routes server-side failures into the same catch as
                // transport exceptions, so both reach the exception dialog.
                throw result.ErrorValue;
            }

            return null;
        }
        catch (Exception ex)
        {
            // There is no separate cancellation catch because this method uses
            // CancellationToken.None throughout, so every exception reaching here is shown to the
            // user.
            ExceptionDialog.ShowException(ex, window);
            return null;
        }
    }

    /// <summary>
    /// Gets a catalog item by id through Api Server, reporting progress through callbacks.
    /// </summary>
    public static async Task<CatalogItem?> GetItemWithCallbacksAsync(Guid id,
                                                                     Action? onStart,
                                                                     Action? onComplete,
                                                                     Action<Exception>? onError,
                                                                     CancellationTokenSource? cancellationSource)
    {
        // The cast drops entities that are not CatalogItem. In that case onComplete has already
        // run, onError is not called, and the caller just receives null.
        return await GetItemBaseWithCallbacksAsync(id, onStart, onComplete, onError, cancellationSource) as CatalogItem;
    }

    /// <summary>
    /// Gets a catalog entity by id through Api Server, reporting progress through callbacks.
    /// </summary>
    public static async Task<CatalogItemBase?> GetItemBaseWithCallbacksAsync(Guid id,
                                                                             Action? onStart,
                                                                             Action? onComplete,
                                                                             Action<Exception>? onError,
                                                                             CancellationTokenSource? cancellationSource)
    {
        try
        {
            // onStart runs before the connection is obtained, so the caller sees it even when
            // opening the connection fails.
            onStart?.Invoke();

            // Without a token source the request cannot be cancelled.
            CancellationToken cancelToken = cancellationSource?.Token ?? CancellationToken.None;
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancelToken);

            FSharpResult<CatalogItemBase, Exception> result = await conn.ApiClient.CatalogGetEntity(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, id, false, false, false, false, cancelToken);

            // onComplete runs as soon as the server has answered, before the result is inspected.
            // For an Error result, the caller therefore gets onComplete followed by onError.
            onComplete?.Invoke();

            if (result.IsOk)
            {
                return result.ResultValue;
            }

            if (result.IsError)
            {
                throw result.ErrorValue;
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated
            return null;
        }
        catch (Exception ex)
        {
            // Errors go only to onError. If no handler is given, the failure is dropped and the
            // caller only sees null.
            onError?.Invoke(ex);
            return null;
        }
    }

    /// <summary>
    /// Gets a catalog directory by id through Api Server.
    /// </summary>
    public static async Task<CatalogDirectory?> GetDirectoryAsync(Guid id,
                                                                  Window window,
                                                                  Action? onStart,
                                                                  Action? onComplete,
                                                                  Action? onError,
                                                                  CancellationTokenSource? cancellationSource)
    {
        try
        {
            // Unlike GetItemBaseWithCallbacksAsync, onComplete here fires only for an Ok result.
            // onError takes no argument because the exception is shown in a dialog instead.
            onStart?.Invoke();

            CancellationToken cancelToken = cancellationSource?.Token ?? CancellationToken.None;
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancelToken);

            FSharpResult<CatalogItemBase, Exception> result = await conn.ApiClient.CatalogGetEntity(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, id, false, false, false, false, cancelToken);

            if (result.IsOk)
            {
                onComplete?.Invoke();
                // An Ok result whose entity is not a directory still triggers onComplete but
                // returns null.
                return result.ResultValue as CatalogDirectory;
            }

            if (result.IsError)
            {
                throw result.ErrorValue;
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated
            return null;
        }
        catch (Exception ex)
        {
            // onError runs before the dialog is shown, so the caller can reset its own UI state
            // first.
            onError?.Invoke();
            ExceptionDialog.ShowException(ex, window);
            return null;
        }
    }

    /// <summary>
    /// Downloads a computed dataset by name and reconstructs it.
    /// </summary>
    public static async Task<Tuple<Dataset?, AnalysisView?>?> ImportDatasetAsync(string datasetName,
                                                                                 Window window,
                                                                                 Action? onStart,
                                                                                 Action? onFinish,
                                                                                 Action? onFail,
                                                                                 Action<long, long?>? onProgress,
                                                                                 CancellationTokenSource? cancellationSource)
    {
        try
        {
            // Callbacks arrive in this order: onStart, any number of onProgress calls, then either
            // onFinish or onFail. A cancellation ends the call with neither of the last two and
            // returns null.
            onStart?.Invoke();

            CancellationToken cancelToken = cancellationSource?.Token ?? CancellationToken.None;
            using BusyCursorScope busy = BusyCursorScope.Begin();

            DatasetImportResult result;

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancelToken);

            // A named local function is used so that the same delegate instance can be removed
            // from the event in the finally block; an inline lambda could not be unsubscribed.
            void fileTransferProgressSubscriber(object? sender, FileTransferProgressEventArgs ev)
            {
                // Values are forwarded as received. FileSize is nullable, so a caller computing a
                // percentage must handle an unknown total, for example 1,048,576 bytes processed
                // with a null size.
                onProgress?.Invoke(ev.ProcessedBytes, ev.FileSize);
            }

            try
            {
                // Subscribing inside the try ensures the finally block removes the handler even if
                // the driver throws or is cancelled. This stops later downloads on the same client
                // from invoking this call's onProgress.
                conn.ApiClient.OnDataDownloadProgress += fileTransferProgressSubscriber;
                DatasetImportDriver driver = new DatasetImportDriver(cancelToken);
                // The load runs through Task.Run so the driver's work is started off the calling
                // thread. The driver gets the cancellation token at construction, and the space
                // name is read again at this point.
                result = await Task.Run(() => driver.LoadComputedDatasetFromServerAsync(conn, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, datasetName, true));
            }
            finally
            {
                // The null check guards the unsubscribe in case the client is no longer set on the
                // connection.
                if (conn.ApiClient is not null)
                {
                    conn.ApiClient.OnDataDownloadProgress -= fileTransferProgressSubscriber;
                }
            }

            onFinish?.Invoke();
            // The dataset and its analysis view both come from the same import result. Either
            // tuple item may be null, while a null tuple means the import did not complete.
            return new Tuple<Dataset?, AnalysisView?>(result.GetDataset(), result.AnalysisView);
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated
            return null;
        }
        catch (Exception ex)
        {
            onFail?.Invoke();
            ExceptionDialog.ShowException(ex, window);
            return null;
        }
    }

    /// <summary>
    /// Downloads the static dataset of a catalog item and reconstructs it.
    /// </summary>
    public static async Task<Tuple<Dataset?, AnalysisView?, DateTime?>?> ImportItemDatasetAsync(CatalogItem item,
                                                                                                Window window,
                                                                                                Action? onStart,
                                                                                                Action? onComplete,
                                                                                                Action? onError,
                                                                                                Action<long, long?>? onProgress)
    {
        // The result-type check runs before any callback or connection. A non-dataset item
        // therefore produces only the error message, and none of onStart, onComplete or onError.
        if (item.Result is not DatasetResult)
        {
            MessageDialogs.ShowError(Catalog_Strings.Error_CatalogEntryNotDataset, window);
            return null;
        }

        try
        {
            onStart?.Invoke();

            using BusyCursorScope busy = BusyCursorScope.Begin();

            DatasetImportResult result;
            DateTime? lastUpdated;

            // This import cannot be cancelled. The connection and the driver both receive
            // CancellationToken.None, and there is no separate catch for cancellation.
            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            void fileTransferProgressSubscriber(object? sender, FileTransferProgressEventArgs ev)
            {
                onProgress?.Invoke(ev.ProcessedBytes, ev.FileSize);
            }

            try
            {
                conn.ApiClient!.OnDataDownloadProgress += fileTransferProgressSubscriber;
                DatasetImportDriver driver = new DatasetImportDriver(CancellationToken.None);
                // The driver returns the import result paired with a last-updated time. The
                // deconstruction below splits the pair into the two locals used to build the
                // returned tuple.
                Tuple<DatasetImportResult, DateTime?> tmp = await Task.Run(() => driver.LoadStaticDatasetFromServerAsync(conn, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item, true));
                (result, lastUpdated) = tmp;
            }
            finally
            {
                if (conn.ApiClient is not null)
                {
                    conn.ApiClient.OnDataDownloadProgress -= fileTransferProgressSubscriber;
                }
            }

            onComplete?.Invoke();
            // The last-updated time is passed through as returned by the driver and may be null.
            return new Tuple<Dataset?, AnalysisView?, DateTime?>(result.GetDataset(), result.AnalysisView, lastUpdated);
        }
        catch (Exception ex)
        {
            onError?.Invoke();
            ExceptionDialog.ShowException(ex, window);
            return null;
        }
    }

    /// <summary>
    /// Asks the server for a computation's link and opens it.
    /// Returns false when none is available or on error.
    /// </summary>
    public static async Task<bool> OpenComputedUrlAsync(ComputationItem item, Window window)
    {
        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
            // Only the item is passed here, not the session or space name that the other client
            // calls in this class receive.
            string linkUrl = await conn.ApiClient.CatalogGetComputedUrlAsync(item, CancellationToken.None);

            // A null or empty URL means no link is available. The method then returns false
            // without any message to the user.
            if (!String.IsNullOrEmpty(linkUrl))
            {
                ProcessLauncher.OpenTarget(linkUrl, window);
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
            return false;
        }
    }

    /// <summary>
    /// Asks the server for a catalog item's static link and opens it.
    /// Returns false when none is available or on error.
    /// </summary>
    public static async Task<bool> OpenStaticUrlAsync(CatalogItem item, Window window)
    {
        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
            // Same flow as OpenComputedUrlAsync, but requests the static link of a catalog item
            // instead of a computation.
            string linkUrl = await conn.ApiClient.CatalogGetStaticUrlAsync(item, CancellationToken.None);

            if (!String.IsNullOrEmpty(linkUrl))
            {
                ProcessLauncher.OpenTarget(linkUrl, window);
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
            return false;
        }
    }

    /// <summary>
    /// Downloads a file asset associated with a Catalog Entry and returns its path on success.
    /// </summary>
    public static async Task<string> DownloadStaticFileAsync(CatalogItem item, string targetFolder, Window window)
    {
        // The pattern match both confirms the item holds a file and binds the FileResult whose
        // FilePath supplies the local file name.
        if (item.Result is not FileResult assetData)
        {
            MessageDialogs.ShowError(Catalog_Strings.Error_CatalogEntryNotFile, window);
            return String.Empty;
        }

        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            // Path.GetFileName keeps only the last segment of the stored path. For example, a
            // FilePath of reports/q1/summary.csv is saved as summary.csv directly inside
            // targetFolder.
            string downloadPath = Path.Combine(targetFolder, Path.GetFileName(assetData.FilePath));

            // FileMode.Create overwrites an existing file of the same name. The file is created
            // before the server stream is opened, so it exists even if opening the stream then
            // fails.
            using (FileStream fileStream = System.IO.File.Open(downloadPath, FileMode.Create))
            {
                using ServerStreamingData streamingData = await conn.ApiClient.CatalogOpenStaticFileDownloadStreamingAsync(conn.ApiSession,
                                                                                                                           ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                                                                                                                           item,
                                                                                                                           CancellationToken.None);
                // The copy uses an 8192-byte buffer. The inner using disposes the server stream
                // first, then the outer block closes the file, before the path is returned.
                await streamingData.Stream.CopyToAsync(fileStream, 8192, CancellationToken.None);
            }

            return downloadPath;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
            return String.Empty;
        }
    }

    /// <summary>
    /// Downloads a file asset associated with a Computation Entry and returns its path on success.
    /// </summary>
    public static async Task<string> DownloadComputedFileAsync(ComputationItem item, string targetFolder, Window window)
    {
        // Only a successful scalar state is accepted. Its Value is used as a file path, and the
        // last segment of that path names the downloaded file.
        if (item.State is not ScalarSuccessComputationState fileData)
        {
            MessageDialogs.ShowError(Compute_Strings.Error_ComputationEntryNotScalar, window);
            return String.Empty;
        }

        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            // As with static files, only the final segment of Value is kept, so the file always
            // lands directly inside targetFolder.
            string downloadPath = Path.Combine(targetFolder, Path.GetFileName(fileData.Value));

            using (FileStream fileStream = System.IO.File.Open(downloadPath, FileMode.Create))
            {
                using ServerStreamingData streamingData = await conn.ApiClient.CatalogOpenComputedFileDownloadStreamingAsync(conn.ApiSession,
                                                                                                                             ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                                                                                                                             item,
                                                                                                                             CancellationToken.None);
                // Same copy as the static download. Both streams are closed before the path is
                // returned; on failure, an empty string is returned after the dialog.
                await streamingData.Stream.CopyToAsync(fileStream, 8192, CancellationToken.None);
            }

            return downloadPath;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
            return String.Empty;
        }
    }

    /// <summary>
    /// Lists the records of a catalog directory, fetching them in batches.
    /// </summary>
    public static async Task<List<CatalogItemBase>?> ListRecordsAsync(Guid? parentId, Window? window, Action? onStart, Action? onComplete, Action<Exception>? onError, CancellationToken? token)
    {
        try
        {
            // A null token becomes CancellationToken.None, so the token.Value reads below never
            // throw.
            token ??= CancellationToken.None;

            onStart?.Invoke();
            using BusyCursorScope busy = BusyCursorScope.Begin();

            // All batches accumulate into this one list, which is returned whole. The caller
            // receives nothing until every batch has arrived.
            List<CatalogItemBase> reusableList = [];

            int startPos = 0;
            // Each request asks for at most 2,048 records, starting at startPos.
            int batchSize = 2_048;

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), token.Value);

            FSharpResult<(List<CatalogItemBase>, bool), Exception> reusableListBatchResult;

            // The loop repeats while the returned flag is true and the last batch was non-empty.
            // The empty-batch check ends the loop even if the flag stays true, so a server
            // returning nothing cannot keep it going.
            do
            {
                // Trace for a directory of 5,000 records, assuming the flag stays true until the
                // last batch: requests start at 0, 2,048 and 4,096, and return 2,048, 2,048 and
                // 904 records.
                reusableListBatchResult = await conn.ApiClient.CatalogListRecordsAsync(conn.ApiSession,
                                                                                       ServerLinkManager.GetSelectedServerLink()
                                                                                                        .SelectedSpaceName,
                                                                                       parentId,
                                                                                       true,
                                                                                       startPos, batchSize,
                                                                                       token.Value);

                // An Error on any batch discards the records already collected; the exception goes
                // to the catch below.
                if (reusableListBatchResult.IsError)
                {
                    throw reusableListBatchResult.ErrorValue;
                }

                reusableList.AddRange(reusableListBatchResult.ResultValue.Item1);

                // The offset advances by the number of records actually returned, not by
                // batchSize, so a short batch does not cause records to be skipped.
                startPos += reusableListBatchResult.ResultValue.Item1.Count;
            } while (reusableListBatchResult.ResultValue.Item2 && (reusableListBatchResult.ResultValue.Item1.Count > 0));

            onComplete?.Invoke();
            return reusableList;
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated.
            return null;
        }
        catch (Exception ex)
        {
            // When onError is supplied, it takes over all error reporting and no dialog is shown.
            if (onError is not null)
            {
                onError(ex);
            }
            else
            {
                // Without onError, a SocketException with ErrorCode 10061 found two InnerException
                // levels down is ignored silently. Any other error is shown in a dialog, and
                // window may be null here.
                if (ex.InnerException?.InnerException is System.Net.Sockets.SocketException { ErrorCode: 10061 })
                {
                    // Ignore
                }
                else
                {
                    ExceptionDialog.ShowException(ex, window);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Renames a catalog directory and updates its name and path on success.
    /// </summary>
    public static async Task<bool> RenameDirectoryAsync(CatalogDirectory directory, string newName, Window window)
    {
        // An empty name returns false without contacting the server or showing a message.
        if (String.IsNullOrEmpty(newName))
        {
            return false;
        }

        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            FSharpResult<CatalogDirectory, Exception> result = await conn.ApiClient.CatalogRenameDirectory(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, directory.Id, newName, CancellationToken.None);

            if (result.IsOk)
            {
                // The directory object is updated in place from the values the server returned,
                // not from newName, so views bound to it show what the server stored.
                directory.Name = result.ResultValue.Name;
                directory.FullPath = result.ResultValue.FullPath;
                return true;
            }

            if (result.IsError)
            {
                // Server errors are shown directly here rather than rethrown; execution then falls
                // through to the final return false.
                ExceptionDialog.ShowException(result.ErrorValue, window);
            }
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
        }

        return false;
    }

    /// <summary>
    /// Creates a catalog directory under the given parent.
    /// </summary>
    public static async Task<CatalogDirectory?> CreateDirectoryAsync(Guid? parentId, string name, Window window)
    {
        // An empty name returns null silently. A null parentId is passed to the server unchanged.
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            FSharpResult<CatalogDirectory, Exception> result = await conn.ApiClient.CatalogCreateDirectory(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, name, parentId, CancellationToken.None);

            if (result.IsOk)
            {
                return result.ResultValue;
            }

            if (result.IsError)
            {
                throw result.ErrorValue;
            }
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
        }

        return null;
    }

    /// <summary>
    /// Searches catalog records by text, optionally within a parent directory.
    /// </summary>
    public static async Task<List<CatalogSearchResult>?> SearchRecordsAsync(string searchText, Guid? parentId, Window? window, CancellationTokenSource? cancellationSource)
    {
        // Empty search text returns null before any server call. Null is also what cancellation
        // and dialog-reported errors return.
        if (String.IsNullOrEmpty(searchText))
        {
            return null;
        }

        try
        {
            CancellationToken cancelToken = cancellationSource?.Token ?? CancellationToken.None;
            using BusyCursorScope busy = BusyCursorScope.Begin();

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancelToken);

            ExtendedMorphServerApiClient.SearchOptions options = new ExtendedMorphServerApiClient.SearchOptions
            {
                SearchText = searchText,
                ParentDirectory = parentId
            };

            // A single request asks for results starting at 0, up to 100,000 of them. The boolean
            // in the returned tuple is never read, so nothing beyond that count is fetched.
            FSharpResult<(List<CatalogSearchResult>, bool), Exception> result = await conn.ApiClient.CatalogSearchRecordsAsync(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, options, 0, 100000, cancelToken);

            if (result.IsOk)
            {
                return result.ResultValue.Item1;
            }

            if (result.IsError)
            {
                throw result.ErrorValue;
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated
            return null;
        }
        catch (Exception ex)
        {
            // With no window to show a dialog on, the exception is rethrown to the caller.
            // Cancellation is still swallowed by the previous catch.
            if (window is not null)
            {
                ExceptionDialog.ShowException(ex, window);
            }
            else
            {
                throw;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates or updates a catalog item and moves it into the given directory when its parent changed.
    /// </summary>
    public static async Task<bool> SaveItemAsync(CatalogItem item, CatalogDirectory? directory, Window window)
    {
        try
        {
            // This method sets the wait cursor directly instead of using BusyCursorScope, and
            // clears it again in the success path, the catch and the finally block.
            Mouse.OverrideCursor = Cursors.Wait;

            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

            bool isNew = item.IsNew;
            // A move is needed only for an existing item whose ParentId differs from the target
            // id. ParentId A with directory B gives true; A with A gives false. A null directory
            // compares as null, so an existing item that has a parent counts as moved. New items
            // get their parent from the create call instead.
            bool isMoved = !isNew && item.ParentId != directory?.Id;

            FSharpResult<CatalogItem, Exception> result = isNew
                ? await conn.ApiClient.CatalogCreateItem(conn.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item, directory?.Id, CancellationToken.None)
                : await conn.ApiClient.CatalogUpdateItem(conn.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item, CancellationToken.None);

            if (result.IsOk)
            {
                // The Id from the create or update response is copied before any move, so the move
                // call receives the item carrying its server Id.
                item.Id = result.ResultValue.Id;

                if (isMoved)
                {
                    // The move uses the default OnConflict value and overwrites result. The check
                    // below therefore sees the move's outcome when a move happened, and the create
                    // or update outcome otherwise.
                    result = await conn.ApiClient.CatalogMoveItem(conn.ApiSession,
                                                                  ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                                                                  item,
                                                                  directory,
                                                                  default(ExtendedMorphServerApiClient.OnConflict),
                                                                  CancellationToken.None);
                }

                // If the move fails, its error is thrown like any other; the Id has already been
                // updated.
                if (result.IsOk)
                {
                    // ParentId is copied from whichever response result now holds. For a plain
                    // update without a move, the local ParentId is left as it was.
                    if (isMoved | isNew)
                    {
                        item.ParentId = result.ResultValue.ParentId;
                    }

                    Mouse.OverrideCursor = null;
                }
                else
                {
                    throw result.ErrorValue;
                }
            }
            else if (result.IsError)
            {
                throw result.ErrorValue;
            }

            return true;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            // The error is logged with the item's name appended to a resolved resource string. A
            // second resolved string is passed as the dialog's message.
            Loggers.App.Error(ex, ResourceStrings.ResolveString(548655257) + item.Name);
            ExceptionDialog.ShowException(ex, ResourceStrings.ResolveString(548655292), window);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        return false;
    }

    /// <summary>
    /// Preview a metric through Api Server.
    /// </summary>
    public static async Task<CatalogItemComputedMetric?> PreviewMetricAsync(CatalogItem item, Window window, CancellationTokenSource? cancellationSource)
    {
        // Returns the computed metric, or null on cancellation or after an error dialog. No
        // exception ever reaches the caller.
        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            CancellationToken cancelToken = cancellationSource?.Token ?? CancellationToken.None;
            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancelToken);

            FSharpResult<CatalogItemComputedMetric, Exception> result = await conn.ApiClient.MetricPreviewItem(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item, cancelToken);

            if (result.IsOk)
            {
                return result.ResultValue;
            }

            if (result.IsError)
            {
                throw result.ErrorValue;
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated
            return null;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
            return null;
        }
    }

    /// <summary>
    /// Preview a state through Api Server.
    /// </summary>
    public static async Task<CatalogItemComputedState?> PreviewStateAsync(CatalogItem item, Window window, CancellationTokenSource? cancellationSource)
    {
        // Same flow as PreviewMetricAsync, but calls StatePreviewItem and returns the computed
        // state.
        try
        {
            using BusyCursorScope busy = BusyCursorScope.Begin();

            CancellationToken cancelToken = cancellationSource?.Token ?? CancellationToken.None;
            IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancelToken);

            FSharpResult<CatalogItemComputedState, Exception> result = await conn.ApiClient.StatePreviewItem(conn.ApiSession,
                ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item, cancelToken);

            if (result.IsOk)
            {
                return result.ResultValue;
            }

            if (result.IsError)
            {
                throw result.ErrorValue;
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            // Ignore, user initiated
            return null;
        }
        catch (Exception ex)
        {
            ExceptionDialog.ShowException(ex, window);
            return null;
        }
    }

    /// <summary>
    /// Asynchronously returns the list of valid state meaning kinds.
    /// </summary>
    public static async Task<IReadOnlyList<CatalogStateMeaning>> GetStateMeaningsAsync(CancellationToken token)
    {
        // This method has no try block. Cancellation, connection failures and Error results all
        // propagate as exceptions, so the caller must handle them.
        token.ThrowIfCancellationRequested();

        // The null-conditional read means a missing server link gives a fallback workspace name
        // instead of throwing at this line.
        string workspaceName = ServerLinkManager.GetSelectedServerLink()?.SelectedSpaceName ?? string.Empty;

        IServerConnection conn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), token);

        FSharpResult<IReadOnlyList<CatalogStateMeaning>, Exception> result = await conn.ApiClient.StateGetMeanings(conn.ApiSession, workspaceName, token);

        if (result.IsOk)
        {
            return result.ResultValue;
        }

        if (result.IsError)
        {
            throw result.ErrorValue;
        }

        // Reached only if the result is neither Ok nor Error; the caller then gets an
        // InvalidOperationException with a generic message.
        throw new InvalidOperationException(Common_Strings.Error_UnexpectedState);
    }

    /// <summary>
    /// Converts a color string (e.g. "#FF8640") into a frozen WPF brush.
    /// Returns null if the input is missing or invalid.
    /// </summary>
    public static Brush? ParseBrush(string? hex)
    {
        // Null, empty and whitespace-only input return null without attempting a conversion.
        if (String.IsNullOrWhiteSpace(hex))
        {
            return null;
        }

        try
        {
            // ColorConverter accepts hex forms such as #FF8640 as well as named colors. An
            // unrecognised string throws, which the catch below turns into null.
            SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);
            // Freezing makes the brush immutable, so it can be shared across bindings and used
            // from threads other than the one that created it.
            brush.Freeze();
            return brush;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Populate CatalogItem.IconName based on the result type.
    /// </summary>
    public static void ApplyIconName(CatalogItem entry)
    {
        // The checks run in order and the first match wins. If none matches, IconName keeps
        // whatever value it already had.
        if (CatalogResultBase.IsDataset(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Table;
        else if (CatalogResultBase.IsFile(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Document;
        else if (CatalogResultBase.IsUrl(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Link;
        else if (CatalogResultBase.IsWorkflow(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Workflow;
        else if (CatalogResultBase.IsRemoteFolder(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Folder;
        else if (CatalogResultBase.IsMetric(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Calculation;
        else if (CatalogResultBase.IsState(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_Checklist;
        else if (CatalogResultBase.IsTableauAsset(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_DataSheet;
        else if (CatalogResultBase.IsPowerBiAsset(entry.ResultType)) entry.IconName = Catalog_Strings.Icon_BarCode;
    }
}
