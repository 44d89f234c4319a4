/*
 * Builds multipart request bodies for batched list-item operations and reads the multipart text
 * that comes back. Each builder nests change sets inside a batch, with each delimiter made from a
 * looked-up prefix plus a fresh GUID, and returns through an out parameter the content type that
 * names the batch boundary. Callers send the stream with that content type. They then pass the
 * response text to ThrowBatchErrors, which throws on failed parts, and to ParseSucceededIds, which
 * collects item ids from successful parts. Both parsers find the body of each part with
 * ExtractResponseBody.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Morph.DataDrivers.SharePoint;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Newtonsoft.Json.Linq;

internal static class BatchBuilder
{
    /// <summary>
    /// Puts every item id into one shared change set, so all items travel in a single unit, and
    /// addresses each part at the item URL built from the list path and the id. An empty sequence
    /// still yields a batch whose change set has an opening and a closing delimiter but no parts.
    /// The returned stream is read-only, and contentType must go out with it because it carries the
    /// batch boundary written into the body.
    /// </summary>
    internal static MemoryStream BuildBatchBody(string webUrl, string listPath, IEnumerable<int> itemIds, out string contentType)
    {
        string batchBoundary = StringResolver.Lookup(-1523446140) + Guid.NewGuid().ToString();
        string changeSetBoundary = StringResolver.Lookup(-1523451812) + Guid.NewGuid().ToString();
        StringBuilder builder = new StringBuilder();
        builder.Append(StringResolver.Lookup(-1523451827) + batchBoundary + StringResolver.Lookup(-1523433743));
        builder.Append(StringResolver.Lookup(-1523451838) + changeSetBoundary + StringResolver.Lookup(-1523336470) + StringResolver.Lookup(-1523433743) + StringResolver.Lookup(-1523433743));
        foreach (int itemId in itemIds)
        {
            string itemUrl = SharePointUriHelper.CreateApiUrl(webUrl, SharePointUriHelper.CreateListPath(listPath, StringResolver.Lookup(-1523451886) + itemId + StringResolver.Lookup(-1523337911)));
            builder.Append(StringResolver.Lookup(-1523451827) + changeSetBoundary + StringResolver.Lookup(-1523433743));
            builder.Append(StringResolver.Lookup(-1523451897));
            builder.Append(StringResolver.Lookup(-1523451938));
            builder.Append(StringResolver.Lookup(-1523451982) + itemUrl + StringResolver.Lookup(-1523451996) + StringResolver.Lookup(-1523433743));
            builder.Append(StringResolver.Lookup(-1523452012));
        }
        // The change set is closed before the batch, so the nesting stays valid. Reversing these
        // two lines would close the outer batch while the inner change set is still open.
        builder.Append(StringResolver.Lookup(-1523451827) + changeSetBoundary + StringResolver.Lookup(-1523451827) + StringResolver.Lookup(-1523433743) + StringResolver.Lookup(-1523433743));
        builder.Append(StringResolver.Lookup(-1523451827) + batchBoundary + StringResolver.Lookup(-1523451827) + StringResolver.Lookup(-1523433743));
        contentType = StringResolver.Lookup(-1523452034) + batchBoundary + StringResolver.Lookup(-1523336470);
        return new MemoryStream(Encoding.UTF8.GetBytes(builder.ToString()), false);
    }

    /// <summary>
    /// Unlike BuildBatchBody, this gives each payload its own change set, with a new GUID boundary
    /// per payload. Every part targets the same requestUrl and carries the payload's metadata as
    /// its body, so N payloads produce N change sets inside one batch.
    /// </summary>
    internal static Stream BuildChangeSetStream(string requestUrl, IReadOnlyList<JsonPayload> payloads, out string contentType)
    {
        Guid guid = Guid.NewGuid();
        string batchBoundary = StringResolver.Lookup(-1523446140) + guid.ToString(StringResolver.Lookup(-1523347950));
        contentType = StringResolver.Lookup(-1523452068) + batchBoundary;
        MemoryStream memoryStream = new MemoryStream();
        // The encoder emits no byte-order mark, so the stream begins with the first delimiter.
        // leaveOpen lets the finally block dispose the writer without closing the memory stream
        // that is returned.
        StreamWriter writer = new StreamWriter(memoryStream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), 8192, leaveOpen: true);
        try
        {
            foreach (JsonPayload payload in payloads)
            {
                guid = Guid.NewGuid();
                string changeSetBoundary = StringResolver.Lookup(-1523451812) + guid.ToString(StringResolver.Lookup(-1523347950));
                writer.Write(StringResolver.Lookup(-1523451827) + batchBoundary + StringResolver.Lookup(-1523433743));
                writer.Write(StringResolver.Lookup(-1523452099) + changeSetBoundary + StringResolver.Lookup(-1523452148));
                writer.Write(StringResolver.Lookup(-1523451827) + changeSetBoundary + StringResolver.Lookup(-1523433743));
                writer.Write(StringResolver.Lookup(-1523451897));
                writer.Write(StringResolver.Lookup(-1523452157));
                writer.Write(StringResolver.Lookup(-1523452199));
                writer.Write(StringResolver.Lookup(-1523452223) + requestUrl + StringResolver.Lookup(-1523452235));
                writer.Write(StringResolver.Lookup(-1523452253));
                writer.Write(StringResolver.Lookup(-1523452302));
                writer.Write(payload.GetMetadata().ToString());
                writer.Write(StringResolver.Lookup(-1523433743));
                writer.Write(StringResolver.Lookup(-1523451827) + changeSetBoundary + StringResolver.Lookup(-1523452355));
            }
            writer.Write(StringResolver.Lookup(-1523451827) + batchBoundary + StringResolver.Lookup(-1523452355));
            // Flushing first pushes the writer's buffered text (up to 8192 characters) into the
            // memory stream. Rewinding then lets the reader start at the first byte; skipping
            // either step would send a truncated or empty body.
            writer.Flush();
            memoryStream.Position = 0L;
            return memoryStream;
        }
        finally
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// Follows the same layout as BuildChangeSetStream, except that each record gets its own item
    /// URL from record.Index. Each body is a JObject that wraps record.Payload under one looked-up
    /// key and sets two other keys to false and null.
    /// </summary>
    internal static Stream BuildJsonBatchStream(string webUrl, string listPath, IReadOnlyList<JsonRecord> records, out string contentType)
    {
        string batchPrefix = StringResolver.Lookup(-1523446140);
        Guid guid = Guid.NewGuid();
        string batchBoundary = batchPrefix + guid.ToString(StringResolver.Lookup(-1523347950));
        contentType = StringResolver.Lookup(-1523452068) + batchBoundary;
        MemoryStream memoryStream = new MemoryStream();
        StreamWriter writer = new StreamWriter(memoryStream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), 8192, leaveOpen: true);
        try
        {
            foreach (JsonRecord record in records)
            {
                string changeSetPrefix = StringResolver.Lookup(-1523451812);
                guid = Guid.NewGuid();
                string changeSetBoundary = changeSetPrefix + guid.ToString(StringResolver.Lookup(-1523347950));
                string itemUrl = SharePointUriHelper.CreateApiUrl(webUrl, SharePointUriHelper.CreateListPath(listPath, StringResolver.Lookup(-1523451886) + record.Index + StringResolver.Lookup(-1523452368)));
                JObject body = new JObject { 
                {
                    StringResolver.Lookup(-1523452397),
                    record.Payload
                }, 
                {
                    StringResolver.Lookup(-1523452416),
                    false
                }, 
                {
                    StringResolver.Lookup(-1523452439),
                    null
                } };
                writer.Write(StringResolver.Lookup(-1523451827) + batchBoundary + StringResolver.Lookup(-1523433743));
                writer.Write(StringResolver.Lookup(-1523452099) + changeSetBoundary + StringResolver.Lookup(-1523452148));
                writer.Write(StringResolver.Lookup(-1523451827) + changeSetBoundary + StringResolver.Lookup(-1523433743));
                writer.Write(StringResolver.Lookup(-1523451897));
                writer.Write(StringResolver.Lookup(-1523452157));
                writer.Write(StringResolver.Lookup(-1523452199));
                writer.Write(StringResolver.Lookup(-1523452223) + itemUrl + StringResolver.Lookup(-1523452235));
                writer.Write(StringResolver.Lookup(-1523452253));
                writer.Write(StringResolver.Lookup(-1523452302));
                writer.Write(body.ToString());
                writer.Write(StringResolver.Lookup(-1523433743));
                writer.Write(StringResolver.Lookup(-1523451827) + changeSetBoundary + StringResolver.Lookup(-1523452355));
            }
            writer.Write(StringResolver.Lookup(-1523451827) + batchBoundary + StringResolver.Lookup(-1523452355));
            writer.Flush();
            memoryStream.Position = 0L;
            return memoryStream;
        }
        finally
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// The marker is found without regard to case, and a content type without it raises
    /// InvalidOperationException. The boundary is the rest of the string from nine characters after
    /// the match start, trimmed of whitespace and then of double quotes; for example, a tail of `
    /// "abc"` becomes abc.
    /// </summary>
    internal static string ExtractBoundary(string contentType)
    {
        int index = contentType.IndexOf(StringResolver.Lookup(-1523452462), StringComparison.OrdinalIgnoreCase);
        if (index < 0)
        {
            throw new InvalidOperationException(StringResolver.Lookup(-1523452478) + contentType + StringResolver.Lookup(-1523346500));
        }
        return contentType.Substring(index + 9).Trim().Trim('"');
    }

    /// <summary>
    /// Collects every failed part before throwing once, so the caller sees all errors together in
    /// one SharePointBatchException. A blank response, or one with no status matches, returns
    /// without error. A status that does not parse as an integer is skipped.
    /// </summary>
    internal static void ThrowBatchErrors(string response)
    {
        if (string.IsNullOrWhiteSpace(response))
        {
            return;
        }
        MatchCollection matches = Regex.Matches(response, StringResolver.Lookup(-1523452526));
        if (matches.Count == 0)
        {
            return;
        }
        List<SharePointBatchException.SharePointBatchError> errors = new List<SharePointBatchException.SharePointBatchError>();
        foreach (Match match in matches)
        {
            if (!int.TryParse(match.Groups[StringResolver.Lookup(-1523448773)].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var statusCode))
            {
                continue;
            }
            string body = ExtractResponseBody(response, match.Index + match.Length);
            string statusText = match.Groups[StringResolver.Lookup(-1523452603)].Value.Trim();
            string label = FindPrecedingLabel(response, match.Index);
            // A status of 400 or more always counts as an error, with its text taken from the
            // body. A status below 400 counts only when its body is JSON from which LabelExtractor
            // gets at least one message; a blank or unparseable body is ignored. For example,
            // parts with statuses 201, 404 and 200, where only the 404 carries messages, give one
            // error.
            if (statusCode >= 400)
            {
                errors.Add(new SharePointBatchException.SharePointBatchError(statusCode, statusText, label, LabelExtractor.ExtractLabelFromText(body)));
            }
            else
            {
                if (string.IsNullOrWhiteSpace(body))
                {
                    continue;
                }
                try
                {
                    IReadOnlyList<string> messages = LabelExtractor.GetErrorMessages(JToken.Parse(body));
                    if (messages.Count > 0)
                    {
                        errors.Add(new SharePointBatchException.SharePointBatchError(statusCode, statusText, label, string.Join(Environment.NewLine, messages)));
                    }
                }
                catch (Newtonsoft.Json.JsonException)
                {
                }
            }
        }
        if (errors.Count > 0)
        {
            throw new SharePointBatchException(errors);
        }
    }

    /// <summary>
    /// Returns an empty list, never null, for a blank response. Only parts with status 200–299 are
    /// read, and their bodies must be JSON objects.
    /// </summary>
    internal static IReadOnlyList<int> ParseSucceededIds(string response)
    {
        List<int> list = new List<int>();
        if (string.IsNullOrWhiteSpace(response))
        {
            return list;
        }
        MatchCollection matchCollection = Regex.Matches(response, StringResolver.Lookup(-1523452618));
        foreach (Match match in matchCollection)
        {
            if (!int.TryParse(match.Groups[StringResolver.Lookup(-1523448773)].Value, out var statusCode) || statusCode < 200 || statusCode >= 300)
            {
                continue;
            }
            string body = ExtractResponseBody(response, match.Index + match.Length);
            if (string.IsNullOrWhiteSpace(body))
            {
                continue;
            }
            try
            {
                JObject json = JToken.Parse(body) as JObject;
                if (json == null)
                {
                    continue;
                }
                // Candidates are tried in order: two paths, then two direct property names, and
                // the first one present wins. The value must parse as an integer greater than
                // zero, so an id of 0 or text that is not a number adds nothing.
                JToken idToken = json.SelectToken(StringResolver.Lookup(-1523452686)) ?? json.SelectToken(StringResolver.Lookup(-1523466133)) ?? json[StringResolver.Lookup(-1523441194)] ?? json[StringResolver.Lookup(-1523382343)];
                if (idToken != null && int.TryParse(idToken.ToString(), out var id) && id > 0)
                {
                    list.Add(id);
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
        }
        return list;
    }

    /// <summary>
    /// Looks forward from startIndex for a four-character separator and falls back to a
    /// two-character one, returning null if neither exists. The body ends at the first terminator
    /// found; a second terminator is tried only when the first is absent, and the end of the string
    /// is used when neither appears. The result is trimmed.
    /// </summary>
    private static string ExtractResponseBody(string response, int startIndex)
    {
        int separatorIndex = response.IndexOf(StringResolver.Lookup(-1523452148), startIndex, StringComparison.Ordinal);
        int separatorLength;
        if (separatorIndex >= 0)
        {
            separatorLength = 4;
        }
        else
        {
            separatorIndex = response.IndexOf(StringResolver.Lookup(-1523452695), startIndex, StringComparison.Ordinal);
            if (separatorIndex < 0)
            {
                return null;
            }
            separatorLength = 2;
        }
        int bodyStart = separatorIndex + separatorLength;
        int bodyEnd = response.IndexOf(StringResolver.Lookup(-1523452706), bodyStart, StringComparison.Ordinal);
        if (bodyEnd < 0)
        {
            bodyEnd = response.IndexOf(StringResolver.Lookup(-1523452715), bodyStart, StringComparison.Ordinal);
        }
        return (bodyEnd >= 0 ? response.Substring(bodyStart, bodyEnd - bodyStart) : response.Substring(bodyStart)).Trim();
    }

    private static string FindPrecedingLabel(string response, int endIndex)
    {
        // The search window is at most 2000 characters before endIndex, so endIndex 3000 scans
        // 1000–3000 and endIndex 500 scans 0–500. The last match is the one nearest the status
        // line, and null means no label was found in the window.
        int startIndex = Math.Max(0, endIndex - 2000);
        MatchCollection matches = Regex.Matches(response.Substring(startIndex, endIndex - startIndex), StringResolver.Lookup(-1523452725));
        if (matches.Count != 0)
        {
            return matches[matches.Count - 1].Groups[StringResolver.Lookup(-1523344070)].Value.Trim();
        }
        return null;
    }
}
