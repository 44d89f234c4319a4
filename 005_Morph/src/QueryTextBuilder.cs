// The query text builder that stood in Morph.DataDrivers.SpssDataDriverFunctions.cs beside the SPSS record readers,
// moved here unchanged (SharePointListDriver builds its list queries with it; the rest of that file is another version
// of the SPSS readers and stays out of the build).
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using SpssLib.DataReader;
using SpssLib.FileParser;
using SpssLib.FileParser.Records;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// Builds the query text from the selected keys, filter, scope, row limit and optional range value;
/// every fixed fragment comes from StringResolver.
/// </summary>
internal static class QueryTextBuilder {
    internal static string BuildQueryText(IReadOnlyList<ConnectorKey> keys, string filter, string scope, bool includeHeader, int limit, int? rangeValue) {
        StringBuilder fields = new StringBuilder(StringResolver.Lookup(-1523452767));
        if (includeHeader) {
            fields.Append(StringResolver.Lookup(-1523452788));
        }
        foreach (ConnectorKey key in keys) {
            // Each key's first part is XML-escaped so characters such as < or & in a field name
            // cannot break the generated markup.
            fields.Append($"{StringResolver.Lookup(-1523452816)}{SecurityElement.Escape(key.GetFirstPart())}{StringResolver.Lookup(-1523452837)}");
        }
        fields.Append(StringResolver.Lookup(-1523452847));

        // A null filter counts as empty, so all the IndexOf checks below always run on a non-null
        // string.
        string value = filter ?? string.Empty;
        // The filter is rewritten only when the first looked-up marker is absent; if it is
        // present, the filter goes on unchanged.
        if (value.IndexOf(StringResolver.Lookup(-1523452867), StringComparison.OrdinalIgnoreCase) < 0) {
            if (value.IndexOf(StringResolver.Lookup(-1523452884), StringComparison.OrdinalIgnoreCase) >= 0) {
                value = value.Replace(StringResolver.Lookup(-1523452895), StringResolver.Lookup(-1523452912));
            }
            else {
                value = StringResolver.Lookup(-1523452983);
            }
        }

        // With a range value, an existing span is rebuilt around it, or the value is inserted into
        // the filter, or the filter is replaced by one built from the value alone.
        if (rangeValue.HasValue) {
            int start = value.IndexOf(StringResolver.Lookup(-1523453063), StringComparison.OrdinalIgnoreCase);
            if (start >= 0) {
                int end = value.IndexOf(StringResolver.Lookup(-1523453078), StringComparison.OrdinalIgnoreCase);
                if (end > start) {
                    // The span runs from start to end plus 8, so it assumes the closing marker is
                    // 8 characters long; for example, start 10 and end 40 take 38 characters.
                    string from = value.Substring(start, (end + 8) - start);
                    string replace = $"{StringResolver.Lookup(-1523453091)}{rangeValue.Value}{StringResolver.Lookup(-1523453157)}"
                        + from.Replace(StringResolver.Lookup(-1523453177), string.Empty).Replace(StringResolver.Lookup(-1523453078), string.Empty)
                        + StringResolver.Lookup(-1523453191);
                    // Remove and Insert use the same start, so the rebuilt span sits exactly where
                    // the old one was.
                    value = value.Remove(start, (end + 8) - start).Insert(start, replace);
                }
            }
            else if (value.IndexOf(StringResolver.Lookup(-1523452884), StringComparison.OrdinalIgnoreCase) >= 0) {
                value = value.Replace(StringResolver.Lookup(-1523453214), $"{StringResolver.Lookup(-1523453228)}{rangeValue.Value}{StringResolver.Lookup(-1523453296)}");
            }
            else {
                value = $"{StringResolver.Lookup(-1523453228)}{rangeValue.Value}{StringResolver.Lookup(-1523453324)}";
            }
        }
        else if (value.IndexOf(StringResolver.Lookup(-1523452884), StringComparison.OrdinalIgnoreCase) < 0) {
            value = string.Concat(StringResolver.Lookup(-1523453214), value, StringResolver.Lookup(-1523452895));
        }

        // A limit of zero or less means no row limit, so no limit fragment is added.
        string limitText = limit <= 0 ? string.Empty : $"{StringResolver.Lookup(-1523453360)}{limit}{StringResolver.Lookup(-1523453375)}";
        // A null or empty scope adds no scope fragment.
        string scopeText = string.IsNullOrEmpty(scope) ? string.Empty : string.Concat(StringResolver.Lookup(-1523453393), scope, StringResolver.Lookup(-1523336470));
        return $"{StringResolver.Lookup(-1523453410)}{scopeText}{StringResolver.Lookup(-1523336449)}{fields}{value}{limitText}{StringResolver.Lookup(-1523453422)}";
    }
}
