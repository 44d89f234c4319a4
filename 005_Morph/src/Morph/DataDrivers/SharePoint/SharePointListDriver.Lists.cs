// The list readers of SharePointListDriver that stood nowhere, written from its calls and the helpers that read
// their results: the columns of a list (its fields over the REST API, each as the ClientOptions record that
// FieldValueConverter, ColumnMappingHelpers and SharePointLookupResolver read: title, internal name, entity
// property name, type, date-only, hidden, read-only, group, fill-in choice, choices, lookup list, lookup field and
// lookup web), the title-to-internal-name map of the column mapping, the context of an import (the columns, query,
// scope, row limit and paging of the default view, a named view or the chosen columns), and the resolution of
// lookup values that came as item ids alone.
using Morph.CSContracts;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Morph.DataDrivers.SharePoint {
  public partial class SharePointListDriver {
    /// <summary>The entries of a REST answer, verbose (d.results) or not (value).</summary>
    private static IEnumerable<JToken> Entries(JToken json) =>
      (json.SelectToken("d.results") ?? json["value"] ?? json.SelectToken("d") ?? json) is JArray array ? array : Enumerable.Empty<JToken>();

    private static JToken Entity(JToken json) => json["d"] ?? json;

    private async Task<Dictionary<string, ClientOptions>> LoadColumnsInfoAsync(string listTitle, CancellationToken cancellationToken) {
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, SharePointUriHelper.CreateListPath(listTitle, "fields"));
      var json = await integratorRequestService.GetRequest(url).ExecuteGetJToken(cancellationToken);
      var columns = new Dictionary<string, ClientOptions>(StringComparer.OrdinalIgnoreCase);
      foreach(var field in Entries(json)) {
        var internalName = (string?)field["InternalName"];
        if(string.IsNullOrEmpty(internalName) || columns.ContainsKey(internalName)) {
          continue;
        }
        var type = (string?)field["TypeAsString"] ?? string.Empty;
        columns[internalName] = new ClientOptions(
          (string?)field["Title"] ?? internalName,
          internalName,
          (string?)field["EntityPropertyName"] ?? internalName,
          type,
          type.StartsWith("DateTime", StringComparison.OrdinalIgnoreCase) && (int?)field["DisplayFormat"] == 0,
          (bool?)field["Hidden"] ?? false,
          (bool?)field["ReadOnlyField"] ?? false,
          (string?)field["Group"] ?? string.Empty,
          (bool?)field["FillInChoice"] ?? false,
          ParseChoices(field["Choices"]),
          (string?)field["LookupList"] ?? string.Empty,
          (string?)field["LookupField"] ?? string.Empty,
          (string?)field["LookupWebId"] ?? string.Empty);
      }
      return columns;
    }

    /// <summary>The internal name of each column under its title (and its own name), for the column mapping.</summary>
    private async Task<Dictionary<string, string>> LoadInternalNamesAsync(string listTitle, CancellationToken cancellationToken) {
      var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      foreach(var column in (await LoadColumnsInfoAsync(listTitle, cancellationToken)).Values.Where(c => !c.GetIsVisible())) {
        names.TryAdd(column.GetSubtitle(), column.GetSubtitle());
        names.TryAdd(column.GetTitle(), column.GetSubtitle());
      }
      return names;
    }

    /// <summary>
    /// The columns to read (internal name twice, for the query and the item key, then the title) with their
    /// settings, the view's query and scope, its row limit and whether that limit is only a page size.
    /// </summary>
    private async Task<(IReadOnlyList<ConnectorKey>, string?, string?, int, bool, IReadOnlyList<ClientOptions>)> LoadListContextAsync(string listTitle, SharePointListImportDriverOptions options, CancellationToken cancellationToken) {
      var columns = await LoadColumnsInfoAsync(listTitle, cancellationToken);
      if(options.Mode == ImportSharePointListMode.SelectedColumns) {
        var chosen = ColumnMappingHelpers.ResolveColumns(columns, options.ColumnNames ?? new List<string>(), listTitle);
        return (chosen.Select(Key).ToArray(), null, null, 0, true, chosen);
      }
      var viewPath = options.Mode == ImportSharePointListMode.SelectedView
        ? "views/GetByTitle('" + SharePointUriHelper.EscapeODataStringLiteral(options.ViewTitle ?? string.Empty) + "')"
        : "DefaultView";
      var view = Entity(await integratorRequestService
        .GetRequest(SharePointUriHelper.CreateApiUrl(listApiUrl, SharePointUriHelper.CreateListPath(listTitle, viewPath + "?$expand=ViewFields")))
        .ExecuteGetJToken(cancellationToken));
      var viewFields = view["ViewFields"]?["Items"] is JToken items ? Entries(items).Select(i => (string?)i).ToList() : new List<string?>();
      var infos = viewFields.Where(name => name != null && columns.ContainsKey(name)).Select(name => columns[name!]).ToArray();
      return (infos.Select(Key).ToArray(), (string?)view["ViewQuery"], null, (int?)view["RowLimit"] ?? 0, (bool?)view["Paged"] ?? true, infos);
    }

    private static ConnectorKey Key(ClientOptions column) => new ConnectorKey(column.GetSubtitle(), column.GetSubtitle(), column.GetTitle());

    /// <summary>
    /// Lookup and person values that came as item ids alone get the text of their lookup column, read from the
    /// lookup list; each such value is written back as the texts of its ids.
    /// </summary>
    private async Task ResolveLookupsAsync(List<JObject> results, IReadOnlyList<ClientOptions> infos, CancellationToken cancellationToken) {
      foreach(var info in infos.Where(i => Guid.TryParse(i.GetNotes(), out _) && !string.IsNullOrEmpty(i.GetRegion()))) {
        var key = info.GetSubtitle();
        var ids = results.SelectMany(item => EnumerateLookupValues(item[key])).Where(v => v.Id.HasValue && v.Value == null).Select(v => v.Id!.Value).Distinct().ToArray();
        if(ids.Length == 0) {
          continue;
        }
        var texts = new Dictionary<int, string?>();
        var lookupField = info.GetRegion();
        // The ids go in batches, so that no request address grows past what the server takes.
        foreach(var batch in ids.Chunk(MaxOutboundBatchSize)) {
          var filter = string.Join(" or ", batch.Select(id => "Id eq " + id));
          var url = SharePointUriHelper.CreateApiUrl(listApiUrl, $"web/lists(guid'{Guid.Parse(info.GetNotes()):D}')/items?$select=Id,{lookupField}&$filter={Uri.EscapeDataString(filter)}");
          foreach(var entry in Entries(await integratorRequestService.GetRequest(url).ExecuteGetJToken(cancellationToken))) {
            if((int?)entry["Id"] is int id) {
              texts[id] = (string?)entry[lookupField];
            }
          }
        }
        foreach(var item in results.Where(r => r[key] != null)) {
          var values = EnumerateLookupValues(item[key]).ToList();
          if(values.Any(v => v.Id.HasValue && v.Value == null)) {
            item[key] = string.Join("; ", values.Select(v => v.Value ?? (v.Id.HasValue && texts.TryGetValue(v.Id.Value, out var text) ? text : null)).Where(t => !string.IsNullOrEmpty(t)));
          }
        }
      }
    }
  }
}
#nullable disable
