using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Morph.Server.Dto.V1.FileUpload;
using Newtonsoft.Json;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// Reads a multipart/form-data upload section by section without buffering it: each file section is
    /// handed to the callback as a stream (with its name, its own size when the section states one, its
    /// content type, the upload metadata and the form values read before it); the other sections are
    /// gathered as form values.
    /// </summary>
    public static class FileStreamingHelper
    {
        /// <summary>The form values of an upload, by name.</summary>
        public sealed class FormValueAccumulator
        {
            private readonly Dictionary<string, List<string>> _values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            internal void Append(string key, string value)
            {
                if (!_values.TryGetValue(key, out var list))
                {
                    _values[key] = list = new List<string>();
                }
                list.Add(value);
            }

            public FormValue GetValue(string key)
                => new FormValue(_values.TryGetValue(key, out var list) ? list : new List<string>());

            /// <summary>Reads the form value of that name as JSON; false when there is none.</summary>
            public bool TryGetDto<T>(string key, out T dto)
            {
                var value = GetValue(key).FirstValue;
                if (string.IsNullOrEmpty(value))
                {
                    dto = default;
                    return false;
                }
                dto = JsonConvert.DeserializeObject<T>(value);
                return dto != null;
            }
        }

        /// <summary>The values a form sent under one name; <see cref="FirstValue"/> is null when it sent none.</summary>
        public sealed class FormValue
        {
            public FormValue(IReadOnlyList<string> values)
            {
                Values = values;
            }

            public IReadOnlyList<string> Values { get; }

            public string FirstValue => Values.Count > 0 ? Values[0] : null;
        }

        public static Task<FormValueAccumulator> StreamFiles(HttpRequest request,
            Func<Stream, string, long?, string, UploadedFileMetadataDto, FormValueAccumulator, Task> onFile,
            CancellationToken cancellationToken = default)
            => StreamSections(request, onFile, false, cancellationToken);

        /// <summary>As <see cref="StreamFiles"/>, for a request that carries one file: a second file fails.</summary>
        public static Task<FormValueAccumulator> StreamSingleFile(HttpRequest request,
            Func<Stream, string, long?, string, UploadedFileMetadataDto, FormValueAccumulator, Task> onFile,
            CancellationToken cancellationToken = default)
            => StreamSections(request, onFile, true, cancellationToken);

        private static async Task<FormValueAccumulator> StreamSections(HttpRequest request,
            Func<Stream, string, long?, string, UploadedFileMetadataDto, FormValueAccumulator, Task> onFile,
            bool singleFile, CancellationToken cancellationToken)
        {
            if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var contentType)
                || !contentType.MediaType.Equals("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Expected a multipart/form-data request, but got {request.ContentType}");
            }

            var boundary = HeaderUtilities.RemoveQuotes(contentType.Boundary).Value;
            if (string.IsNullOrWhiteSpace(boundary))
            {
                throw new InvalidDataException("Missing content-type boundary.");
            }

            var form = new FormValueAccumulator();
            var reader = new MultipartReader(boundary, request.Body);
            var files = 0;
            MultipartSection section;
            while ((section = await reader.ReadNextSectionAsync(cancellationToken)) != null)
            {
                if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition))
                {
                    continue;
                }

                if (disposition.FileName.HasValue || disposition.FileNameStar.HasValue)
                {
                    if (singleFile && files > 0)
                    {
                        throw new InvalidDataException("Multiple files are not allowed");
                    }
                    files++;

                    var fileName = HeaderUtilities.RemoveQuotes(disposition.FileNameStar.HasValue ? disposition.FileNameStar : disposition.FileName).Value;
                    long? fileSize = section.Headers.TryGetValue(HeaderNames.ContentLength, out var length)
                                     && long.TryParse(length, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedLength)
                        ? parsedLength
                        : null;
                    var metadata = new UploadedFileMetadataDto
                    {
                        LastModified = disposition.ModificationDate?.UtcDateTime,
                        IfMatch = ParseIfMatch(request)
                    };
                    await onFile(section.Body, fileName, fileSize, section.ContentType, metadata, form);
                }
                else if (disposition.DispositionType.Equals("form-data"))
                {
                    using var streamReader = new StreamReader(section.Body);
                    form.Append(HeaderUtilities.RemoveQuotes(disposition.Name).Value, await streamReader.ReadToEndAsync(cancellationToken));
                }
            }

            return form;
        }

        /// <summary>
        /// The If-Match precondition as the server SDK writes it: <c>"lastUpdatedUnixTime-size"</c>; null
        /// when the request has none.
        /// </summary>
        private static UploadedFileETagDto ParseIfMatch(HttpRequest request)
        {
            var value = request.Headers[HeaderNames.IfMatch].ToString().Trim().Trim('"');
            var dash = value.LastIndexOf('-');
            if (dash <= 0
                || !long.TryParse(value.Substring(0, dash), NumberStyles.Integer, CultureInfo.InvariantCulture, out var lastUpdated)
                || !long.TryParse(value.Substring(dash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var size))
            {
                return null;
            }

            return new UploadedFileETagDto { LastUpdatedUnixTime = lastUpdated, Size = size };
        }
    }
}
