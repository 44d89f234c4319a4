// The export of SharePointListDriver, which stood nowhere but in the members it runs (GetColumnsForExportAsync,
// LoadListItemType, IsSpecialFieldType, UploadItemsAndGetIdsAsync): each row becomes a new list item, its plain
// columns set in the item's create request, its lookup and person columns (the special types) set after by
// validateUpdateListItem on the created item, as UpdateItemsAsync sets them; rows go in batches of
// MaxOutboundBatchSize.
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Morph.DataDrivers.SharePoint {
  public partial class SharePointListDriver {
    /// <summary>
    /// Adds the rows of the dataset to the list as new items.
    /// </summary>
    /// <returns>The dataset passed on, or its columns alone when it has no rows.</returns>
    /// <exception cref="Exception">No dataset column maps to a list column.</exception>
    public async Task<CommandResult> InsertItemsAsync(string listName, Dataset dataset, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMapping, SharePointLookupResolutionMode lookupResolutionMode, CancellationToken token) {
      token.ThrowIfCancellationRequested();
      StringUtil.EnsureNonEmptyStringArgument(listName, "listName");
      var rowCount = dataset.Fields.Length == 0 ? 0 : dataset.Fields[0].Length;
      if(rowCount == 0) {
        return CommandResult.OnlyHeaders(dataset)!;
      }

      var mapping = await GetColumnsForExportAsync(listName, columnMappingMode, columnMapping, dataset, null!, token);
      if(mapping.Count == 0) {
        throw new Exception("No columns to import, list is not prepared for import");
      }
      var xFormDigest = await GetFormatDigestAsync(token);
      var columns = await LoadColumnsInfoAsync(listName, token);
      var cultureInfo = mapping.Values.Any(name => columns.TryGetValue(name, out var info)
        && (string.Equals(info.GetPublisher(), StringResolver.Lookup(-1523421558), StringComparison.OrdinalIgnoreCase)
          || string.Equals(info.GetPublisher(), StringResolver.Lookup(-1523359423), StringComparison.OrdinalIgnoreCase)
          || string.Equals(info.GetPublisher(), StringResolver.Lookup(-1523379806), StringComparison.OrdinalIgnoreCase)))
        ? await GetCurrentCultureAsync(token)
        : null;
      var itemType = await LoadListItemType(listName, token);
      var lookupResolver = new SharePointLookupResolver(listApiUrl, integratorRequestService, xFormDigest, lookupResolutionMode);
      var itemsUrl = SharePointUriHelper.CreateApiUrl(listApiUrl, SharePointUriHelper.CreateListPath(listName, "items"));

      var payloads = new List<JsonPayload>(MaxOutboundBatchSize);
      for(var row = 0; row < rowCount; row++) {
        token.ThrowIfCancellationRequested();
        var item = new JObject { ["__metadata"] = new JObject { ["type"] = itemType } };
        var laterValues = new JArray();
        foreach(var (datasetColName, internalName) in mapping) {
          var field = dataset.Fields.FirstOrDefault(f => string.Equals(f.Name, datasetColName, StringComparison.OrdinalIgnoreCase));
          if(field is null || !columns.TryGetValue(internalName, out var colDef)) {
            continue;
          }
          var colValue = FieldValueConverter.FormatFieldValue(colDef, field[row]?.Content ?? string.Empty, row + 1, cultureInfo);
          colValue = await lookupResolver.ResolveFieldValueAsync(colDef, colValue, row + 1, token);
          if(IsSpecialFieldType(colDef.GetPublisher())) {
            laterValues.Add(new JObject {
              [StringResolver.Lookup(-1523470424)] = internalName,
              [StringResolver.Lookup(-1523457612)] = FieldValueConverter.ResolveLookupValue(internalName, colDef.GetPublisher(), colValue, lookupResolutionMode)
            });
          } else {
            FieldValueConverter.SetJsonFieldValue(item, colDef, FieldValueConverter.NormalizeChoiceValue(colDef, colValue), row + 1);
          }
        }
        payloads.Add(new JsonPayload(item, laterValues));
        if(payloads.Count == MaxOutboundBatchSize || row == rowCount - 1) {
          await UploadItemsAndGetIdsAsync(listName, itemsUrl, payloads, xFormDigest, token);
          payloads.Clear();
        }
      }
      return new CommandResult(dataset, null);
    }
  }
}
#nullable disable
