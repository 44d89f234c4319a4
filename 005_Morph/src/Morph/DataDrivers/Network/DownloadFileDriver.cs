/*
 * Downloads a file from a URL to a local path, either asynchronously through HttpClient or
 * synchronously through WebClient, with both paths sharing the driver's cookie container and
 * optional credential pair. Each download first lands in a temporary file named from the
 * destination, which then replaces the target according to the file-exists option. A finally block
 * removes any leftover temporary file, whether the transfer succeeded, failed or was cancelled.
 * Cancellation is checked before any work starts.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Net;
using System.Net.Http.Headers;

namespace Morph.DataDrivers.Network;

public class DownloadFileDriver
{
    private readonly CookieContainer _cookieContainer;
    /// <summary>
    /// Optional user name and password pair; when present it becomes a NetworkCredential on both
    /// download paths, and when absent no credentials are set.
    /// </summary>
    private readonly FSharpOption<Tuple<string, string>> _credentials;

    public DownloadFileDriver(CookieContainer cookieContainer, FSharpOption<Tuple<string, string>> credentials)
    {
        _cookieContainer = cookieContainer ??
                         throw new ArgumentNullException(nameof(cookieContainer));
        _credentials = credentials;
    }

    public async Task HttpDownload(string sourceUrl, string destFilePath, FileExistsOptionWithRename fileExistsOption, CancellationToken cancellationToken)
    {
        if (sourceUrl == null)
            throw new ArgumentNullException(nameof(sourceUrl));
        if (destFilePath == null)
            throw new ArgumentNullException(nameof(destFilePath));

        cancellationToken.ThrowIfCancellationRequested();

        // Writing to a temporary file first means a failed or cancelled transfer leaves any
        // existing target file untouched.
        var tempPath = FileSystemUtil.GetTempFileName(destFilePath);
        try
        {
            // Sharing the driver's cookie container sends cookies stored by earlier requests and
            // keeps new ones; gzip and deflate bodies are decompressed transparently.
            var httpClientHandler = new HttpClientHandler
            {
                UseCookies = true,
                CookieContainer = _cookieContainer,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            _credentials.MatchSome(pair =>
            httpClientHandler.Credentials = new System.Net.NetworkCredential(pair.Item1, pair.Item2));

            try
            {
                // Passing true makes disposing the client also dispose the handler created above.
                using var httpClient = new HttpClient(httpClientHandler, true);

                using var httpRequestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(sourceUrl)
                };

                // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
                // rather than buffered in memory.
                using var response = await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

                // A failure status throws before any file is created, e.g. a 404 gives "Http
                // request failed with code 404 and message `Not Found`".
                EnsurSuccessStatus(response);

                // The using block closes the temporary file before the replace step needs it.
                using (var tempFile = File.Create(tempPath))
                    await (await response.Content.ReadAsStreamAsync()).CopyToAsync(tempFile, 81920, cancellationToken);

                FileSystemUtil.ReplaceTargetFileWithTempFile(destFilePath, tempPath, fileExistsOption, cancellationToken);
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // A cancellation exception while the caller's token is not cancelled comes from
                // the HttpClient's own timeout, so it is reported as a TimeoutException; caller
                // cancellation propagates unchanged.
                throw new TimeoutException("The request timed out.");
            }
        }
        finally
        {
            // Runs on every outcome; after a successful replace the temporary file may already be
            // gone, hence the existence check.
            FileSystemUtil.DeleteTempFileIfExists(tempPath, true);
        }
    }

    private void EnsurSuccessStatus(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
            throw new Exception($"Http request failed with code {(int)response.StatusCode} and message `{response.ReasonPhrase}`");
    }

    public void WebDownload(string url, string destFilePath, FileExistsOptionWithRename fileExistsOption, CancellationToken cancellationToken)
    {
        if (url == null)
            throw new ArgumentNullException(nameof(url));
        if (destFilePath == null)
            throw new ArgumentNullException(nameof(destFilePath));

        cancellationToken.ThrowIfCancellationRequested();

        var tempPath = FileSystemUtil.GetTempFileName(destFilePath);
        try
        {
            // Same temporary-file pattern as HttpDownload, but the transfer blocks the calling
            // thread.
            DownloadFile(url, tempPath, _credentials, cancellationToken);

            FileSystemUtil.ReplaceTargetFileWithTempFile(destFilePath, tempPath, fileExistsOption, cancellationToken);
        }
        finally
        {
            FileSystemUtil.DeleteTempFileIfExists(tempPath, true);
        }
    }

    private static void DownloadFile(string url, string destFilePath, FSharpOption<Tuple<string, string>> credentials, CancellationToken cancellationToken)
    {
        using var client = new WebClient();
        cancellationToken.ThrowIfCancellationRequested();
        credentials.MatchSome(pair =>
            client.Credentials = new NetworkCredential(pair.Item1, pair.Item2));

        // Cancelling the token aborts the running WebClient transfer; the registration is released
        // when the method returns.
        using var r = cancellationToken.Register(() => client.CancelAsync());
        try
        {
            client.DownloadFileTaskAsync(url, destFilePath).Wait();
        }
        catch (AggregateException ex)
        {
            // When the failure stems from cancellation, an OperationCanceledException is thrown
            // instead of the WebClient error.
            cancellationToken.ThrowIfCancellationRequested();
            // A single inner exception is unwrapped and flattened; several inner exceptions
            // rethrow the original AggregateException.
            if (ex.InnerExceptions.Count != 1)
                throw;
            throw HelperUtil.FlattenException(ex.InnerExceptions[0]);
        }
    }
}
