/*
 * Pulls a readable message out of error payloads and collects per-row errors from job results.
 * ExtractLabelFromToken reads message fields under an "error" or "Error" object.
 * ExtractLabelFromText builds on it by trying the body as JSON, then as XML, and finally returning
 * the trimmed body itself, cut to 2000 characters. GetErrorMessages turns flagged entries of a
 * result array into text lines, and ThrowOnErrors raises them as one exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal static class LabelExtractor
{
    internal static string ExtractLabelFromToken(JToken payload)
    {
        if (!(payload is JObject root)) return null;

        // Both casings are tried, lower-case first. A missing key gives null, which the loops
        // skip.
        JToken[] candidates =
        {
            root["error"],
            root["Error"]
        };

        // The first pass looks for the nested form, so {"error":{"message":{"value":"X"}}} gives
        // X. Only if no candidate has that form does the second pass accept a plain string, so
        // {"Error":{"message":"Y"}} gives Y.
        foreach (var error in candidates)
        {
            if ((error as JObject)?["message"] is not JObject embedded) continue;
            var message = (string)embedded["value"];
            if (!string.IsNullOrWhiteSpace(message)) return message;
        }

        foreach (var candidate in candidates)
        {
            var message = (candidate as JObject)?["message"];
            if (message?.Type != JTokenType.String) continue;
            var text = (string)message;
            if (!string.IsNullOrWhiteSpace(text)) return text;
        }

        return null;
    }

    internal static string ExtractLabelFromText(string body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        body = body.Trim();

        try
        {
            var parsed = JToken.Parse(body);
            var jsonMessage = ExtractLabelFromToken(parsed);
            if (!string.IsNullOrWhiteSpace(jsonMessage)) return jsonMessage;

            // This fallback catches a non-string scalar message such as 42, which the token pass
            // rejects by type, and returns "42". Only the first existing key of error and Error is
            // examined here.
            var root = parsed as JObject;
            var error = root?["error"] ?? root?["Error"];
            var text = (error as JObject)?["message"] is JValue value ? (string)value : null;
            if (!string.IsNullOrWhiteSpace(text)) return text;
        }
        catch (JsonException)
        {
            // Not JSON – continue with other formats.
        }

        try
        {
            var xmlDoc = XDocument.Parse(body);
            // Takes the first element in document order whose local name is message in any casing,
            // so namespaces do not matter.
            var xmlMessage = xmlDoc.Descendants()
                .FirstOrDefault(e => e.Name.LocalName.Equals("message", StringComparison.OrdinalIgnoreCase))?.Value;
            if (!string.IsNullOrWhiteSpace(xmlMessage)) return xmlMessage.Trim();
        }
        catch
        {
            // Not XML.
        }

        // A 2500-character body comes back as its first 2000 characters plus "...", which is 2003
        // characters in all.
        return body.Length <= 2000 ? body : body.Substring(0, 2000) + "...";
    }

    internal static void ThrowOnErrors(JToken jobPayload)
    {
        var errors = GetErrorMessages(jobPayload);
        // All messages are joined with newlines into a single exception, and nothing is thrown
        // when the list is empty.
        if (errors.Count > 0) throw new Exception(string.Join(Environment.NewLine, errors));
    }

    internal static IReadOnlyList<string> GetErrorMessages(JToken jobPayload)
    {
        // The array is the payload itself, otherwise its value property, otherwise job. A payload
        // matching none of these gives an empty list.
        var errorArray = jobPayload as JArray ?? jobPayload?["value"] as JArray ?? jobPayload?.SelectToken("$.job") as JArray ?? jobPayload?.SelectToken("job") as JArray;
        if (errorArray is null) return Array.Empty<string>();

        var errors = new List<string>();
        foreach (var err in errorArray.OfType<JObject>())
        {
            // An entry counts as an error when isError is true or toJToken is non-zero. Missing
            // fields read as false and 0.
            var toJToken = ((int?) err["toJToken"]).GetValueOrDefault();
            if (((bool?) err["isError"]).GetValueOrDefault() || toJToken != 0)
            {
                var reason = (string) err["getReason"];
                var load = (string) err["load"];
                // For example, isError true, getReason X, toJToken 3 and no load give "Error X:
                // Input row 3".
                var line = string.IsNullOrWhiteSpace(reason) ? string.Empty : $"Error {reason}: ";

                errors.Add(line + (string.IsNullOrWhiteSpace(load) ? $"Input row {toJToken}" : load));
            }
        }

        return errors;
    }
}
