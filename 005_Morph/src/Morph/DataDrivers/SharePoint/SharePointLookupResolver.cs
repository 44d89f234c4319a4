/*
 * Turns lookup column values given as display text into SharePoint item IDs and writes them back
 * to list items. Callers first queue each value with DeferLookupResolutionAsync, which also
 * registers one SharePointResolverListBinding per target lookup list and tracks which lookup
 * fields that list must be indexed by. ExecuteDeferredResolutions then resolves every queued value
 * through its binding and saves the item updates in batches. Each binding loads its list once,
 * reads all items page by page into a cache keyed by field name and text value, and answers every
 * later lookup from that cache.
 */
namespace Morph.DataDrivers.SharePoint;

using Microsoft.SharePoint.Client;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public class SharePointLookupResolver
{
    /// <summary>
    /// Number of item updates queued on the context before they are sent with one ExecuteQueryAsync
    /// call.
    /// </summary>
    private const int BatchSizeLimit = 100;

    private readonly ClientContextWithCancellation _context;
    private readonly bool _transparentMode;
    
    /// <summary>
    /// Values queued since the last ExecuteDeferredResolutions; cleared only after every batch has
    /// been sent.
    /// </summary>
    private readonly List<DeferredValue?> _deferredValues = new List<DeferredValue?>();
    /// <summary>
    /// One binding per lookup list ID, so each list is loaded and scanned once however many fields
    /// or values point at it.
    /// </summary>
    private readonly Dictionary<string, SharePointResolverListBinding> _lookupBindings = new();

    public SharePointLookupResolver(ClientContextWithCancellation context, bool isTransparentMode)
    {
        _context = context;
        _transparentMode = isTransparentMode;
    }

    /// <summary>
    /// Returns true only when the value was queued; false means the caller's value was not taken
    /// over by the resolver.
    /// </summary>
    public Task<bool> DeferLookupResolutionAsync(
        FieldLookup? targetField, ListItem targetItem, string targetProperty, object rawValue,
        CancellationToken token
    )
    {
        if (targetField is null) return Task.FromResult(false);
        if (rawValue is null || string.IsNullOrEmpty(rawValue.ToString()!)) return Task.FromResult(false);

        if (_transparentMode)
        {
            // If we're in transparent moded, we don't do any lookup resolution whatsoever.
            // And this means that we do not expect any text to be passed here, but a number
            if (!int.TryParse(rawValue.ToString(), out _))
                // Throwing as the value is expected to be numeric here
                throw new Exception(String.Format(Captions.NumberValuePassedAsTextLookupValue, rawValue) + Captions.IncorrectColumnConfigurationToolkitOrString);

            return Task.FromResult(false);
        }

        _deferredValues.Add(new DeferredValue
        {
            LookupValue = rawValue,
            SourceField = targetField,
            TargetItem = targetItem,
            TargetProperty = targetProperty
        });

        // TrackField must run for every field before that binding first resolves a value, because
        // EnsureLoad fixes the requested field set on first load and later fields are not fetched.
        if (!_lookupBindings.TryGetValue(targetField.LookupList, out var lookupBinding))
        {
            lookupBinding = new SharePointResolverListBinding(_context, targetField.LookupList);
            _lookupBindings.Add(targetField.LookupList, lookupBinding);
        }

        lookupBinding.TrackField(targetField);
        return Task.FromResult(true);
    }
    
    public async Task ExecuteDeferredResolutions(CancellationToken token)
    {
        // In transparent mode nothing was deferred
        if (_transparentMode) return;

        // If no transparent mode, we need to resolve all lookup values
        // using local index
        var batchSize = 0;
        
        foreach (var value in _deferredValues)
        {
            // Queued values whose list has no binding are skipped without being written.
            if (!_lookupBindings.TryGetValue(value!.SourceField!.LookupList, out var binding))
                continue;

            // An unmatched or empty value resolves to null, which is then written to the item and
            // clears the lookup.
            var lookupValue = await binding.Lookup(value.SourceField!, value.LookupValue!, token);
            value.TargetItem![value.TargetProperty!] = lookupValue;
            value.TargetItem.Update();
            batchSize += 1;
            
            // With 250 queued values this sends at 100 and 200, and the final 50 go out after the
            // loop.
            if (batchSize >= BatchSizeLimit)
            {
                await _context.ExecuteQueryAsync();
                batchSize = 0;
            }
        }

        // Send the remaining updates of the last incomplete batch
        if (batchSize > 0)
            await _context.ExecuteQueryAsync();
        
        _deferredValues.Clear();
    }

    private sealed class DeferredValue
    {
        public object? LookupValue { get; set; }
        public FieldLookup? SourceField { get; set; }
        public ListItem? TargetItem { get; set; }
        public string? TargetProperty { get; set; }
    }
}

/// <summary>
/// Resolves text values to item IDs within one SharePoint list, identified by its GUID string.
/// </summary>
public class SharePointResolverListBinding
{
    private readonly ClientContext _clientContext;
    private readonly string _id;
    /// <summary>
    /// Maps (field internal name, text value) to item ID; if two items share a value, the one read
    /// later overwrites the earlier.
    /// </summary>
    private readonly Dictionary<LookupResolveRequest, int> _lookupCache = new();
    private readonly HashSet<FieldLookup> _lookupFields = new();
    
    private bool _isExecuted;
    private string? _listName;
    private bool _loaded;
    private string[]? _requestedFields;

    public SharePointResolverListBinding(ClientContext clientContext, string listId)
    {
        _clientContext = clientContext;
        _id = listId;
    }

    /// <summary>
    /// Compares by ToString, so an integer 42 matches an item whose field text is "42"; the
    /// comparison is case sensitive.
    /// </summary>
    public async Task<object?> Lookup(FieldLookup sourceField, object value, CancellationToken token)
    {
        // Empty value, nothing to resolve
        if (value is null || string.IsNullOrEmpty(value.ToString()))
        {
            return null;
        }

        token.ThrowIfCancellationRequested();
        await EnsureLoad(token);
        
        await ExecuteRequestedFields(token);
        return _lookupCache.TryGetValue(new LookupResolveRequest(sourceField.LookupField, value.ToString()), 
            out var lookupId)
            ? new FieldLookupValue{ LookupId = lookupId }
            : null;
    }

    public void TrackField(FieldLookup lookupField) => _lookupFields.Add(lookupField);
    
    private async Task ExecuteRequestedFields(CancellationToken token)
    {
        // Runs at most once per binding, and not at all until EnsureLoad has succeeded.
        if (_isExecuted || !_loaded) return;

        ListItemCollectionPosition? position = null;
        do
        {
            token.ThrowIfCancellationRequested();
            // Reads every item recursively in pages of up to 5,000 rows, fetching only the tracked
            // fields.
            var request = new ListExtension.CamlQuery
            {
                Scope = ViewScope.Recursive,
                ViewFields = _requestedFields,
                Query = string.Empty,
                ListItemCollectionPosition = position,
                RowLimit = 5_000,
                AllowIncrementalPaging = true,
            };

            request.EnableIncrementalPaging(true);
                var items = await ListExtension.GetItemsAsync(_clientContext, _listName!, request);
                foreach (var item in items)
                {
                    // Every requested field of every item is indexed, so one scan serves all
                    // lookup fields pointing at this list.
                    foreach (var fieldName in _requestedFields!)
                        _lookupCache[new LookupResolveRequest(fieldName, item.FieldValuesAsText[fieldName])] = item.Id;
                }

                // A null position marks the last page and ends the loop.
                position = items.ListItemCollectionPosition;
        } while (position is not null);
        
        _isExecuted = true;
    }
    
    private async Task EnsureLoad(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (_loaded) return;
        try
        {
            // Guid.Parse throws for an ID that is not a GUID, and that exception passes through
            // the catch below.
            var sharePointList = _clientContext.Web.Lists.GetById(Guid.Parse(_id));

            if (sharePointList is null) return;
        
            _clientContext.Load(sharePointList,
                list => list.Title);

            // Only visible fields are loaded, so a tracked field that is hidden is left out of the
            // requested set and its values never resolve.
            var allTargetFieldsLoad = _clientContext.LoadQuery(
                sharePointList.Fields.Where(field => !field.Hidden)
                    .Include(
                        field => field.InternalName,
                        field => field.Title));
        
            await _clientContext.ExecuteQueryAsync();

            // Evaluate the set of properties we need to request, this ignores others
            var lookupFieldNames = _lookupFields.Select(lookup => lookup.LookupField).ToHashSet();
            // Keeps only the list fields whose internal name matches a tracked lookup field.
            _requestedFields = allTargetFieldsLoad
                .Where(field => lookupFieldNames.Contains(field.InternalName))
                .Select(field => field.InternalName).ToArray();
            
            _listName = sharePointList?.Title;
            _loaded = true;
        }
        catch
        {
            // Left unloaded when loading throws, so the next lookup retries the load.
            _loaded = false;
            // Rethrows so the caller sees the original failure.
            throw;
        }
    }
}

// This class describes the resolve request to the SharePoint index
// Field value should be kept as an string to deny complex objects and
// any kind of indexing partition (like locale-specific write of dates).
// The target list value location is always ID, source value always a lookup value
internal sealed class LookupResolveRequest : IEquatable<LookupResolveRequest>
{
    private readonly string _lookedFieldName;
    private readonly string _lookedUpValue;

    /// <summary>
    /// Keys the lookup cache: the looked-up field's internal name and the value as text.
    /// </summary>
    public LookupResolveRequest(string internalName, string value)
    {
        _lookedFieldName = internalName;
        _lookedUpValue = value;
    }

    private string LookedFieldName => _lookedFieldName;
    private string LookedUpValue => _lookedUpValue;

    public override string ToString() => $"[{LookedUpValue}] in {LookedFieldName}";

    public bool Equals(LookupResolveRequest? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Both parts are compared with ordinal string equality, so "abc" and "ABC" are different
        // keys.
        return LookedFieldName == other.LookedFieldName && LookedUpValue == other.LookedUpValue;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((LookupResolveRequest)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Combines both string hashes; a null part counts as 0, so equal keys always hash
            // alike.
            return ((LookedFieldName != null ? LookedFieldName.GetHashCode() : 0) * 397) ^
                   (LookedUpValue != null ? LookedUpValue.GetHashCode() : 0);
        }
    }
}
