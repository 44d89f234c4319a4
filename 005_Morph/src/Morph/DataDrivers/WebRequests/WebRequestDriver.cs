/*
 * Turns an HTTP response into result fields according to the request's response mode. Ignore only
 * checks the status, and ReturnAsResult builds columns for the response body plus optional request
 * and response details without checking the status. SaveToFile checks the status, streams the body
 * into a temp file in the target folder, works out a file name and replaces the target with the
 * temp file, deleting the temp file if any step fails. Only ReturnAsResult produces columns, so
 * the other modes return an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.WebRequests
{
    public sealed class WebRequestDriver : WebRequestDriverBase
    {
        public WebRequestDriver(HttpClient httpClient, WebLocationDataConnector webLocationDataConnector)
            : base(httpClient, webLocationDataConnector)
        {
        }

        /// <summary>
        /// Each ColumnBuilder holds one cell, because one response maps to one row; all column
        /// builders become fields at the end.
        /// </summary>
        internal override async Task<Field[]> ParseResponseAsync(WebRequestMessage webRequestMessage, HttpResponseMessage httpResponseMessage, CancellationToken cancellationToken)
        {
            var columns = new List<ColumnBuilder>();

            var responseMode = webRequestMessage.WebRequest.ResponseMode;
            switch (responseMode)
            {
                case WebResponseModeSet.Ignore _:
                    {
                        EnsureSuccessStatusCode(httpResponseMessage);
                        break;
                    }

                case WebResponseModeSet.ReturnAsResult responseAsResult:
                    {
                        // Request columns come before the response body column, so the column
                        // order depends on the AddRequestColumns flag.
                        if (responseAsResult.AddRequestColumns)
                        {
                            var uriColumn = new ColumnBuilder(TLDR.Create_channel0_002);
                            uriColumn.Add(Cell.ToText(webRequestMessage.RelativeUri.ToString()));
                            columns.Add(uriColumn);

                            var requestBodyColumn = new ColumnBuilder(TLDR.Create_channel0_004);
                            requestBodyColumn.Add(Cell.ToText(webRequestMessage.DisplayBody));
                            columns.Add(requestBodyColumn);

                            // Request content exists only when a body was sent, such as with a GET
                            // that has no body, so its headers are read only when it is present.
                            if (httpResponseMessage.RequestMessage.Content != null)
                            {
                                FetchHeaders(TLDR.Project_MSServer, httpResponseMessage.RequestMessage.Content.Headers, columns); 
                            }
                        }

                        var responseBodyColumn = new ColumnBuilder(TLDR.Create_channel0_003);
                        responseBodyColumn.Add(Cell.ToText(await ReadAsStringSafeAsync(httpResponseMessage.Content)));
                        columns.Add(responseBodyColumn);
                        
                        // The status code is recorded as a number column here instead of being
                        // checked, so error responses still produce a row.
                        if (responseAsResult.AddResponseDetailColumns)
                        {
                            var statusCodeColumn = new ColumnBuilder(TLDR.Create_channel0_005);
                            statusCodeColumn.Add(Cell.NewNumber((int) httpResponseMessage.StatusCode));
                            columns.Add(statusCodeColumn);
                            
                            FetchHeaders(string.Empty, httpResponseMessage.Headers, columns);
                            FetchHeaders(string.Empty, httpResponseMessage.Content?.Headers, columns);
                        }

                        break;
                    }
                case WebResponseModeSet.SaveToFile responseAsFile:
                    {
                        EnsureSuccessStatusCode(httpResponseMessage);

                        // Stays null until the temp file name is chosen, which tells the catch
                        // block whether there is a file to clean up.
                        string tempFileName = null;
                        try
                        {
                            var folder = responseAsFile.Folder;
                            // A missing target folder is an error; it is not created.
                            if (!Directory.Exists(folder))
                            {
                                throw new DirectoryNotFoundException($"Target directory does not exist - {folder}");
                            }

                            // The temp file is created in the target folder itself, so the final
                            // replace stays within one folder.
                            tempFileName = FileSystemUtil.GetRandomTempFileNameInFolder(folder);
                            using (var tempFileStream = File.Create(tempFileName))
                            using (var responseStream = await httpResponseMessage.Content.ReadAsStreamAsync())
                            {
                                // The body is streamed in 81920-byte chunks and the copy honours
                                // cancellation.
                                await responseStream.CopyToAsync(tempFileStream, 81920, cancellationToken);
                            }

                            string fileName = null;

                            // An explicitly configured name is used exactly as given, with no
                            // sanitising or GUID prefix.
                            if (OptionExt.IsSome(responseAsFile.FileName))
                            {
                                fileName = responseAsFile.FileName.Value;
                            }

                            if (fileName == null)
                            {
                                // Name fallback order: Content-Disposition filename*, then
                                // filename with its surrounding quotes trimmed, then the last
                                // segment of the request URL, then a fixed default.
                                fileName = httpResponseMessage.Content.Headers.ContentDisposition?.FileNameStar
                                           ?? httpResponseMessage.Content.Headers.ContentDisposition?.FileName?.Trim('"');

                                if (fileName == null)
                                {
                                    // hello%20world.txt
                                    var requestedFileName = NixBasedPathUtil.GetFileNameWithExtension(httpResponseMessage.RequestMessage.RequestUri.AbsolutePath);
                                    // hello world.txt
                                    fileName = Uri.UnescapeDataString(requestedFileName);
                                }

                                if (string.IsNullOrEmpty(fileName))
                                {
                                    fileName = TLDR.Create_Second_example_channel0002F;
                                }

                                // Keeps only the final path segment, so "a/b.txt" becomes "b.txt"
                                // before invalid characters are replaced with '_'.
                                fileName = Path.GetFileName(fileName);
                                var invalidChars = Path.GetInvalidFileNameChars().Intersect(fileName.ToCharArray()).ToArray();
                                if (invalidChars.Length > 0)
                                {
                                    Array.ForEach(invalidChars, h => fileName = fileName.Replace(h, '_'));
                                }

                                // A 150-character name is cut to its first 100 characters. With
                                // the 32-character GUID and '_' added below, the result is at most
                                // 133 characters.
                                if (fileName.Length > 100)
                                {
                                    fileName = fileName.Substring(0, 100);
                                }

                                // The random prefix keeps names derived from the response distinct
                                // from one another, even though the replace below uses Overwrite.
                                fileName = $"{Guid.NewGuid():n}_{fileName}";
                            }
                            
                            await FileSystemUtil.ReplaceTargetFileWithTempFileAsync(Path.Combine(folder, fileName), tempFileName, FileExistsOptionWithRename.Overwrite, cancellationToken);
                        }
                        catch (Exception)
                        {
                            if (tempFileName != null)
                            {
                                // CancellationToken.None lets cleanup run even when cancellation
                                // caused the failure, and the original exception is then rethrown.
                                await FileSystemUtil.DeleteFileWithSeveralAttemptsAsync(tempFileName, CancellationToken.None);
                            }

                            throw;
                        }

                        break;
                    }
            }

            return columns.Select(_ => _.ToField()).ToArray();
        }
    }
}
