/*
 * Carries out SharePoint folder and file deletes through a transfer client, and sends REST POST
 * calls that create folders, take a folder path plus file name, or upload one fragment of a file.
 * Each REST helper reads the site URL first and sends it as the value of one request header. The
 * relative part of each URL is built from looked-up text and separator-normalized paths, then
 * resolved against BaseApiUriString. ReadChunkAsync fills part of a buffer from a stream.
 * UploadFragmentAsync posts the first payloadLength bytes of a buffer as one body.
 * GetPositiveIntegers lazily pulls positive integers out of JSON items.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
namespace Morph.DataDrivers.SharePoint
{
    public partial class SharePointCommandDriver : IDisposable
    {
        /// <summary>
        /// The library name is resolved twice, once for the client and once for the transfer
        /// context. The remote path text is evaluated against the module parameters and the
        /// action's first input. The FolderNotFoundOption is passed through unchanged.
        /// </summary>
        internal async Task DeleteFolderAsync(Morph.CSContracts.Commands.SharePointCommandDeleteFolder command, CancellationToken token) { if (command == null) { throw new ArgumentNullException("command"); } SharePointFileTransferClient client = await this.GetTransferClientAsync(this.ResolveLibraryName(command), token); var outFolderPath = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput, false); await client.DeleteFolderAsync(CreateTransferContext(this.ResolveLibraryName(command)), outFolderPath, command.FolderNotFoundOption, token); }
        private async Task EnsureFolderAsync(string folderPath, string fileName, CancellationToken token)
        {
            // Both checks throw before any network call is made. An empty or whitespace-only
            // argument is rejected the same way as null.
            if (string.IsNullOrWhiteSpace(folderPath)) { throw new ArgumentNullException(StringResolver.Lookup(-1523450315)); }
            if (string.IsNullOrWhiteSpace(fileName)) { throw new ArgumentNullException(StringResolver.Lookup(-1523450351)); }
            // The site URL is read again on every call rather than cached here.
            var headerValue = await this.ReadSiteUrlAsync(token);
            var relativeUrl = $"{StringResolver.Lookup(-1523465449)}{NormalizeSeparators(folderPath)}{StringResolver.Lookup(-1523333419)}{StringResolver.Lookup(-1523450247)}{NormalizeSeparators(fileName)}{StringResolver.Lookup(-1523333419)}";
            // Resolution follows System.Uri rules, so the last path segment of the base is kept
            // only when the base ends with a slash.
            var url = new Uri(new Uri(this.BaseApiUriString), relativeUrl).ToString();
            // The request has no body. Only the response headers are awaited, and their result is
            // discarded.
            await this.integratorService.PostRequest(url).NoBody().WithRequestHeaders([Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523465412), [headerValue])]).ExecuteGetHeaders(token);
        }
        private static async Task<int> ReadChunkAsync(Stream source, byte[] buffer, int offset, int count, CancellationToken token)
        {
            int totalRead = 0;
            // One ReadAsync may return fewer bytes than asked, so reading loops. For example, with
            // count 10, reads of 4 and then 6 return 10. Reads of 4 and then 0 return 4, which
            // means the stream ended.
            while (totalRead < count)
            {
                int read = await source.ReadAsync(buffer, offset + totalRead, count - totalRead, token);
                if (read == 0)
                {
                    break;
                }
                totalRead += read;
            }
            return totalRead;
        }
        private async Task UploadFragmentAsync(string fileName, Guid identifier, long fragmentOffset, byte[] payload, int payloadLength, CancellationToken token)
        {
            var headerValue = await this.ReadSiteUrlAsync(token);
            // The Guid is formatted with its default ToString, and the offset is written as a
            // plain decimal number.
            var relativeUrl = $"{StringResolver.Lookup(-1523465309)}{NormalizeSeparators(fileName)}{StringResolver.Lookup(-1523333419)}{StringResolver.Lookup(-1523465353)}{identifier}{StringResolver.Lookup(-1523465392)}{fragmentOffset}{StringResolver.Lookup(-1523337911)}";
            var url = new Uri(new Uri(this.BaseApiUriString), relativeUrl).ToString();
            // The stream wraps only the first payloadLength bytes as read-only, so the buffer may
            // be larger than the data sent. It is disposed once the request finishes.
            using (var singleBlockStream = new MemoryStream(payload, 0, payloadLength, false))
            {
                var request = this.integratorService.PostRequest(url);
                var body = new StreamCommandObject(singleBlockStream, false);
                body.SetContentType(StringResolver.Lookup(-1523326337));
                await request.WithBody(body).WithRequestHeaders([Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523465412), [headerValue])]).ExecuteGetHeaders(token);
            }
        }
        internal async Task DeleteFilesAsync(Morph.CSContracts.Commands.SharePointCommandDeleteFiles command, Project project, Dataset dataset, CancellationToken token) 
        { 
            if (command == null) 
                throw new ArgumentNullException("command"); if (project == null) 
                throw new ArgumentNullException("project"); if (dataset == null) 
                throw new ArgumentNullException("dataset"); 
            SharePointFileTransferClient client = await this.GetTransferClientAsync(this.ResolveLibraryName(command), token); 
            // The paths come from the dataset column named by FileListColumnName.
            var filePaths = FileListUtil.GetUniqueFilePathsFromDataset(dataset, command.FileListColumnName);
            await client.DeleteListOfFiles(CreateTransferContext(this.ResolveLibraryName(command)), filePaths, command.FileNotFoundOption, token); 
        }
        private static IEnumerable<int> GetPositiveIntegers(IEnumerable<JToken> items)
        {
            // As an iterator, this runs only when the result is enumerated.
            foreach (var item in items)
            {
                JToken entry = item[StringResolver.Lookup(-1523450141)];
                // Items that lack the looked-up property are skipped silently.
                if (entry == null)
                {
                    continue;
                }
                int? firstValue = ParseNullableInt(entry[StringResolver.Lookup(-1523450165)]);
                int? secondValue = ParseNullableInt(entry[StringResolver.Lookup(-1523450182)]);
                // Each entry yields up to two values, first then second. Null, zero and negative
                // values are dropped, so values 3 and 0 yield only 3.
                if (firstValue.HasValue && firstValue.Value > 0)
                {
                    yield return firstValue.Value;
                }
                if (secondValue.HasValue && secondValue.Value > 0)
                {
                    yield return secondValue.Value;
                }
            }
        }
        private async Task CreateFolderAsync(string folderPath, string folderName, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(folderPath)) { throw new ArgumentNullException(StringResolver.Lookup(-1523465574)); }
            if (string.IsNullOrWhiteSpace(folderName)) { throw new ArgumentNullException(StringResolver.Lookup(-1523413709)); }
            var headerValue = await this.ReadSiteUrlAsync(token);
            // Same pattern as EnsureFolderAsync, but the folder name goes after a different fixed
            // piece and no file name is added.
            var relativeUrl = $"{StringResolver.Lookup(-1523465449)}{NormalizeSeparators(folderPath)}{StringResolver.Lookup(-1523465610)}{NormalizeSeparators(folderName)}{StringResolver.Lookup(-1523333419)}";
            var url = new Uri(new Uri(this.BaseApiUriString), relativeUrl).ToString();
            await this.integratorService.PostRequest(url).NoBody().WithRequestHeaders([Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523465412), [headerValue])]).ExecuteGetHeaders(token);
        }
    }
}
