/*
 * Turns the display text of lookup and person columns in one row into SharePoint numeric
 * identifiers. ResolveFieldValueAsync picks a path by the column's type string: string types go
 * through lookup-list metadata and a CAML item query, and integer types go through the site's
 * ensureuser endpoint. Values that already hold positive integer identifiers pass through without
 * a request. One instance caches the site id, lookup column metadata, resolved item ids and user
 * ids, so a value repeated across rows costs one request. A missing, unknown or ambiguous value
 * throws with the row number and column name.
 */
using Morph.CSContracts;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Holds mutable caches, so one instance serves one run against one site URL, and later rows reuse
/// what earlier rows resolved.
/// </summary>
internal sealed class SharePointLookupResolver
{
    private readonly string siteUrl;
    private readonly IntegratorRequestService requestService;
    private readonly string apiVersion;
    private readonly SharePointLookupResolutionMode resolutionMode;
    /// <summary>
    /// Keyed by site, list and configured column name, so each lookup column's metadata request is
    /// sent at most once per instance.
    /// </summary>
    private readonly Dictionary<ListScope, ColumnInfo2> cachedLookupMetadataByList = new Dictionary<ListScope, ColumnInfo2>();
    /// <summary>
    /// Keyed by the metadata scope plus the raw value, untrimmed, so "Sales" and " Sales" are
    /// cached apart.
    /// </summary>
    private readonly Dictionary<ItemLookupKey, int> cachedLookupIdByText = new Dictionary<ItemLookupKey, int>();
    /// <summary>
    /// Case-insensitive, so "Alice" and "ALICE" share one ensureuser result.
    /// </summary>
    private readonly Dictionary<string, int> cachedUserIdByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Kept apart from siteId because a failed parse leaves siteId as Guid.Empty while the flag
    /// stays false, so the next call retries the request.
    /// </summary>
    private bool siteIdResolved;
    private Guid siteId;

    /// <summary>
    /// Creates a resolver for one SPDataPusher execution.
    /// </summary>
    internal SharePointLookupResolver(string siteUrl, IntegratorRequestService requestService, string apiVersion, SharePointLookupResolutionMode resolutionMode)
    {
        this.siteUrl = siteUrl;
        this.requestService = requestService;
        this.apiVersion = apiVersion;
        this.resolutionMode = resolutionMode;
    }

    /// <summary>
    /// Resolves a lookup or person value of a single row to SharePoint identifiers.
    /// </summary>
    internal async Task<string> ResolveFieldValueAsync(ClientOptions field, string value, long rCount, CancellationToken token)
    {
        // Transparent mode, a missing column description or a blank value returns the input
        // untouched with no request.
        if (resolutionMode == SharePointLookupResolutionMode.Transparent || field == null || string.IsNullOrWhiteSpace(value))
        {
            return value;
        }
        // Only the two Collection(...) types are multi-value, and the value is then split and
        // rejoined with ";#".
        bool isCollection = field.GetPublisher().Equals("Collection(Edm.String)", StringComparison.OrdinalIgnoreCase) || field.GetPublisher().Equals("Collection(Edm.Int32)", StringComparison.OrdinalIgnoreCase);
        // Edm.String and its collection take the lookup path.
        if (field.GetPublisher().Equals("Edm.String", StringComparison.OrdinalIgnoreCase) || field.GetPublisher().Equals("Collection(Edm.String)", StringComparison.OrdinalIgnoreCase))
        {
            return await ResolveAdditionalValueAsync(field, value, isCollection, rCount, token);
        }
        // Edm.Int32 and its collection take the person path.
        if (field.GetPublisher().Equals("Edm.Int32", StringComparison.OrdinalIgnoreCase) || field.GetPublisher().Equals("Collection(Edm.Int32)", StringComparison.OrdinalIgnoreCase))
        {
            return await ResolveUserValueAsync(field, value, isCollection, rCount, token);
        }
        // Any other type string is returned unchanged.
        return value;
    }

    /// <summary>
    /// Resolves all non-empty values passed for a Lookup or Multi-Lookup column.
    /// </summary>
    private async Task<string> ResolveAdditionalValueAsync(ClientOptions field, string textValue, bool isCollection, long rCount, CancellationToken token)
    {
        // Fast path with no metadata request: a single value such as "12" or "12;#Sales" is
        // returned verbatim, so a column without a valid list GUID still works when ids are given.
        if (!isCollection && TryGetLookupIdValue(textValue, out _))
        {
            return textValue;
        }
        // A multi-value text made only of ids or id/text pairs is also returned verbatim.
        if (isCollection && IsLookupIdList(textValue))
        {
            return textValue;
        }

        // Metadata is resolved before the loop, so a mixed value such as "3;#Beta" still needs a
        // valid list GUID and column name.
        var (scope, column) = await ResolveListMetadataAsync(field, rCount, token);
        string[] textValues = isCollection ? FieldValueConverter.SplitMultiValue(textValue) : new[] { textValue };
        List<string> identifiers = new List<string>(textValues.Length);

        foreach (var value in textValues)
        {
            token.ThrowIfCancellationRequested();
            // A part that is already an id is normalised to the bare number, so "12;#Sales"
            // becomes "12".
            if (TryGetLookupIdValue(value, out int existingLookupId))
            {
                identifiers.Add(existingLookupId.ToString(CultureInfo.InvariantCulture));
                continue;
            }

            ItemLookupKey cacheKey = new ItemLookupKey(scope, value);
            if (!cachedLookupIdByText.TryGetValue(cacheKey, out int resolvedLookupId))
            {
                // Only a successful lookup reaches the cache, because ResolveColumnValueAsync
                // throws for a missing or ambiguous value.
                resolvedLookupId = await ResolveColumnValueAsync(field, column, scope.WebId, value, rCount, token);
                cachedLookupIdByText[cacheKey] = resolvedLookupId;
            }
            identifiers.Add(resolvedLookupId.ToString(CultureInfo.InvariantCulture));
        }

        // For example, parts "Alpha" and "Beta" resolving to 7 and 9 give "7;#9". A single value
        // always yields exactly one identifier, so Single cannot fail here.
        return isCollection ? string.Join(";#", identifiers) : identifiers.Single();
    }

    /// <summary>
    /// Resolves all non-empty values passed for a Person or Multi-Person column.
    /// </summary>
    private async Task<string> ResolveUserValueAsync(ClientOptions field, string textValue, bool isCollection, long rCount, CancellationToken token)
    {
        // Same id fast paths as the lookup path, with no request.
        if (!isCollection && TryGetLookupIdValue(textValue, out _))
        {
            return textValue;
        }
        if (isCollection && IsLookupIdList(textValue))
        {
            return textValue;
        }

        string[] textValues = isCollection ? FieldValueConverter.SplitMultiValue(textValue) : new[] { textValue };
        List<string> identifiers = new List<string>(textValues.Length);

        foreach (var value in textValues)
        {
            token.ThrowIfCancellationRequested();
            if (TryGetLookupIdValue(value, out int existingUserId))
            {
                identifiers.Add(existingUserId.ToString(CultureInfo.InvariantCulture));
                continue;
            }

            // Trimmed before both the cache lookup and the ensureuser call, so " alice" and
            // "alice" share one entry.
            string userName = value.Trim();
            if (!cachedUserIdByName.TryGetValue(userName, out int userId))
            {
                userId = await ResolveUncachedUserIdAsync(field, userName, rCount, token);
                cachedUserIdByName[userName] = userId;
            }
            identifiers.Add(userId.ToString(CultureInfo.InvariantCulture));
        }

        return isCollection ? string.Join(";#", identifiers) : identifiers.Single();
    }

    /// <summary>
    /// Resolves the lookup list and the internal name and type of its lookup column.
    /// </summary>
    private async Task<(ListScope Scope, ColumnInfo2 Column)> ResolveListMetadataAsync(ClientOptions field, long rCount, CancellationToken token)
    {
        string fieldName = GetFieldDisplayName(field);
        // The value from GetNotes must parse as a GUID and names the lookup list.
        if (!TryParseGuid(field.GetNotes(), out Guid listGuid))
        {
            throw new Exception($"Item {rCount}: column {fieldName}: the lookup list identifier must be a GUID.");
        }
        // The value from GetRegion is the lookup column's internal name or title in that list.
        if (string.IsNullOrWhiteSpace(field.GetRegion()))
        {
            throw new Exception($"Item {rCount}: column {fieldName}: the lookup column name is empty.");
        }

        Guid currentSiteId = await ResolveSiteIdAsync(token);
        // GetLocale may name the lookup site; an empty, unparsable or all-zero value falls back to
        // the current site.
        Guid lookupSiteId = TryParseGuid(field.GetLocale(), out Guid configuredSiteId) && configuredSiteId != Guid.Empty ? configuredSiteId : currentSiteId;
        if (lookupSiteId != currentSiteId)
        {
            throw new Exception($"Item {rCount}: column {fieldName}: lookups into another site are not supported. Lookup site: {lookupSiteId}.");
        }

        // The list GUID is stored in the WebId slot and the column name in Url, and
        // ResolveAdditionalValueAsync later passes WebId as the list to query.
        ListScope key = new ListScope(lookupSiteId, listGuid, field.GetRegion());
        if (cachedLookupMetadataByList.TryGetValue(key, out ColumnInfo2 cachedColumn))
        {
            return (key, cachedColumn);
        }

        // The column name is escaped as an OData string literal because it sits inside quotes in
        // the URL, and only the two properties needed are selected.
        string requestUrl = $"_api/web/lists(guid'{listGuid:D}')/fields/getbyinternalnameortitle('{SharePointUriHelper.EscapeODataStringLiteral(field.GetRegion())}')" + "?$select=InternalName,TypeAsString";
        requestUrl = SharePointUriHelper.NormalizeUrl(siteUrl, requestUrl);

        JToken response = await requestService
            .GetRequest(requestUrl)
            .ExecuteGetJToken(token);

        // Both reads accept a plain or a verbose ("d.") response shape.
        string internalName = ReadJsonString(response, "InternalName");
        string fieldType = ReadJsonString(response, "TypeAsString");
        if (string.IsNullOrWhiteSpace(internalName))
        {
            throw new Exception($"Item {rCount}: column {fieldName}: unable to resolve lookup column {field.GetRegion()}." + " Please ensure it exists in the lookup list.");
        }

        // The SharePoint type is mapped now, so each later item query can use the CAML Value Type
        // directly.
        ColumnInfo2 column = new ColumnInfo2(internalName, ToCamlValueType(fieldType));
        cachedLookupMetadataByList[key] = column;
        return (key, column);
    }

    /// <summary>
    /// Resolves a lookup display value to its SharePoint item identifier.
    /// </summary>
    private async Task<int> ResolveColumnValueAsync(ClientOptions field, ColumnInfo2 column, Guid listGuid, string lookupValue, long rCount, CancellationToken token)
    {
        // Column name and value are XML-escaped because they are spliced into CAML markup; a value
        // such as "A&B" becomes "A&amp;B".
        string columnName = SecurityElement.Escape(column.Name);
        string escapedValue = SecurityElement.Escape(lookupValue);
        // For column Title of type Text and value "Sales", the query is an Eq on FieldRef Title
        // with a Text Value of "Sales".
        string viewXml = "<View><Query><Where><Eq>" + $"<FieldRef Name='{columnName}'/><Value Type='{column.FieldType}'>{escapedValue}</Value>" + "</Eq></Where></Query></View>";
        string requestUrl = SharePointUriHelper.NormalizeUrl(siteUrl, $"_api/web/lists(guid'{listGuid:D}')/GetItems");
        // GetItems takes the CAML query as query.ViewXml in a POST body.
        JObject body = new JObject { ["query"] = new JObject { ["ViewXml"] = viewXml } };

        // Asks for odata=nometadata, so results usually arrive under "value"; the OData-Version
        // header carries the configured apiVersion.
        JToken response = await requestService
            .PostRequest(requestUrl)
            .WithBody(new JsonCommand(body))
            .WithRequestHeaders(new ReadOnlyArrayList<Tuple<string, IEnumerable<string>>>(new[]
            {
                Tuple.Create<string, IEnumerable<string>>("Accept", new SingleItemList<string>("application/json;odata=nometadata")),
                Tuple.Create<string, IEnumerable<string>>("OData-Version", new SingleItemList<string>(apiVersion))
            }))
            .ExecuteGetJToken(token);

        // Reads verbose d.results or plain value, accepts ID or Id, and drops missing and
        // non-positive ids. Duplicates collapse, so rows reporting 4 and 4 give one id.
        var ids = ((response.SelectToken("d.results") as JArray) ?? (response["value"] as JArray) ?? new JArray())
            .Select(x => (int?)x["ID"] ?? (int?)x["Id"])
            .Where(x => x.HasValue && x.Value > 0)
            .Select(x => x.Value)
            .Distinct()
            .ToArray();
        string fieldName = GetFieldDisplayName(field);
        // No match is an error, not a blank value.
        if (ids.Length == 0)
        {
            throw new Exception($"Item {rCount}: column {fieldName}: lookup value {lookupValue} was not found in the lookup list.");
        }
        // Two different matching items cannot be told apart, so the value is rejected.
        if (ids.Length > 1)
        {
            throw new Exception($"Item {rCount}: column {fieldName}: lookup value {lookupValue}." + " Multiple items in the lookup list match this value.");
        }
        return ids[0];
    }

    /// <summary>
    /// Finds the site user id matching a user name, adding the user to the site if needed.
    /// </summary>
    private async Task<int> ResolveUncachedUserIdAsync(ClientOptions field, string userName, long rCount, CancellationToken token)
    {
        try
        {
            string requestUrl = SharePointUriHelper.NormalizeUrl(siteUrl, "_api/web/ensureuser");

            JToken ret = await requestService
                .PostRequest(requestUrl)
                .WithBody(new JsonCommand(new JObject { ["logonName"] = userName }))
                .WithRequestHeaders(new ReadOnlyArrayList<Tuple<string, IEnumerable<string>>>(new[]
                {
                    Tuple.Create<string, IEnumerable<string>>("Accept", new SingleItemList<string>("application/json;odata=nometadata")),
                    Tuple.Create<string, IEnumerable<string>>("OData-Version", new SingleItemList<string>(apiVersion))
                }))
                .ExecuteGetJToken(token);

            // Accepts a plain or verbose ("d.Id") response; a missing or non-positive id falls
            // through to the not-found error below.
            JToken jId = ret["Id"] ?? ret.SelectToken("d.Id");
            int id;
            if (jId != null && int.TryParse(jId.ToString(), out id) && id > 0)
            {
                return id;
            }
        }
        catch (OperationCanceledException)
        {
            // Rethrown as is, so cancellation is not wrapped as a user-resolution failure.
            throw;
        }
        catch (Exception ex)
        {
            // Request failures are wrapped with row and column context and keep the inner
            // exception.
            throw new Exception($"Item {rCount}: column {GetFieldDisplayName(field)}: unable to resolve user {userName}. " + ex.Message, ex);
        }
        // Outside the try, so this message is not wrapped again by the catch above.
        throw new Exception($"Item {rCount}: column {GetFieldDisplayName(field)}: unable to resolve user {userName}: no matching user was found.");
    }

    /// <summary>
    /// Resolves the identifier of the current SharePoint site once per resolver.
    /// </summary>
    private async Task<Guid> ResolveSiteIdAsync(CancellationToken token)
    {
        if (siteIdResolved)
        {
            return siteId;
        }

        string requestUrl = SharePointUriHelper.NormalizeUrl(siteUrl, "_api/web?$select=Id");
        JToken response = await requestService
            .GetRequest(requestUrl)
            .ExecuteGetJToken(token);

        // Guid.TryParse writes siteId even on failure, which is why the flag below is set only
        // after success.
        if (!Guid.TryParse(ReadJsonString(response, "Id"), out siteId))
        {
            throw new Exception("Unable to resolve the SharePoint site identifier.");
        }

        siteIdResolved = true;
        return siteId;
    }

    /// <summary>
    /// Returns true when a multi-value text already holds only identifiers or identifier/text pairs.
    /// </summary>
    private static bool IsLookupIdList(string value)
    {
        // A text without ";#" is never a list; TryGetLookupIdValue handles single ids.
        if (string.IsNullOrWhiteSpace(value) || !value.Contains(";#"))
        {
            return false;
        }
        string[] parts = value.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
        if (parts.Length == 0)
        {
            return false;
        }
        // For example, "3;#5" gives parts "3" and "5", all ids, so true.
        if (parts.All(x => TryGetLookupIdValue(x, out _)))
        {
            return true;
        }
        // Otherwise the parts must form id/text pairs: "3;#Alpha;#5;#Beta" has ids at even
        // positions 0 and 2, so true. "3;#Alpha;#5" has an odd count and is false.
        if (parts.Length % 2 == 0)
        {
            return parts.Where((x, index) => (index & 1) == 0).All(x => TryGetLookupIdValue(x, out _));
        }
        return false;
    }

    /// <summary>
    /// Returns true when a numeric lookup identifier was passed instead of display text.
    /// </summary>
    private static bool TryGetLookupIdValue(string value, out int lookupId)
    {
        lookupId = 0;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }
        string text = value;
        // Only the text before the first ";#" counts, so "12;#Sales" yields 12.
        int separatorIndex = value.IndexOf(";#", StringComparison.Ordinal);
        if (separatorIndex >= 0)
        {
            text = value.Substring(0, separatorIndex);
        }
        // Zero and negative numbers are rejected, so "0" or "-3" is treated as display text.
        return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out lookupId) && lookupId > 0;
    }

    /// <summary>
    /// Parses a GUID that may be wrapped in braces.
    /// </summary>
    private static bool TryParseGuid(string value, out Guid guid)
    {
        // Null becomes empty and fails; braces and surrounding spaces are removed first, so "
        // {guid} " parses.
        return Guid.TryParse((value ?? string.Empty).Trim().Trim('{', '}'), out guid);
    }

    /// <summary>
    /// Reads a string property from a plain or verbose OData response.
    /// </summary>
    private static string ReadJsonString(JToken token, string propertyName)
    {
        // Tries the top-level property first, then the verbose "d." wrapper; a null token gives
        // null.
        string value = (string)token?[propertyName];
        if (value == null)
        {
            value = (string)token?.SelectToken("d." + propertyName);
        }
        return value;
    }

    /// <summary>
    /// Returns the column title, or its internal name when the title is empty, for diagnostics.
    /// </summary>
    private static string GetFieldDisplayName(ClientOptions field)
    {
        // Used only in error messages; falls back to GetSubtitle when the title is blank.
        if (!string.IsNullOrWhiteSpace(field.GetTitle()))
        {
            return field.GetTitle();
        }
        return field.GetSubtitle();
    }

    /// <summary>
    /// Maps a SharePoint field type to the CAML value type used in item queries.
    /// </summary>
    private static string ToCamlValueType(string fieldType)
    {
        // Case-insensitive: "Counter" maps to Integer, and null, "Text", "Note" or any unknown
        // type falls to Text.
        switch (fieldType?.ToLowerInvariant())
        {
            case "integer":
            case "counter":
                return "Integer";
            case "number":
            case "currency":
                return "Number";
            case "boolean":
                return "Boolean";
            case "datetime":
                return "DateTime";
            case "guid":
                return "Guid";
            default:
                return "Text";
        }
    }

    /// <summary>
    /// Internal name and CAML value type of a lookup column.
    /// </summary>
    private readonly record struct ColumnInfo2(string Name, string FieldType);

    /// <summary>
    /// Cache key for resolved lookup values.
    /// </summary>
    private readonly record struct ItemLookupKey(ListScope Scope, string LookupValue);

    /// <summary>
    /// Cache key for lookup list metadata.
    /// </summary>
    private readonly record struct ListScope(Guid SiteId, Guid WebId, string Url);
}
