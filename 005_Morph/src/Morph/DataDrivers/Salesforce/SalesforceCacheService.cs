/*
 * Keeps Salesforce object descriptors in two caches: a static, read-only map deserialized once
 * from a compressed JSON resource embedded in the assembly, and a per-instance map filled by
 * converting live descriptors. GetCachedDescriptor loads the embedded map on first use and looks
 * names up in it. ToCachedObjectAsync walks child and parent relationships recursively and stores
 * each converted object in the instance map. FromCachedObject turns a cached descriptor back into
 * a live one that keeps only related object names and the given explorer.
 */
using Morph.CSContracts;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Reflection;

namespace Morph.DataDrivers.Salesforce;

public class SalesforceCacheService {    
    /// <summary>
    /// Keyed by qualified API name and separate from the static embedded map, so
    /// GetCachedDescriptor never sees entries added here by ToCachedObjectAsync.
    /// </summary>
    private readonly ConcurrentDictionary<string, CachedObjectDescriptor> cache = new();
    
    // Used by EnsureLoadedAsync() so the embedded cache is loaded only once
    // even if it's called from multiple threads
    private static readonly SemaphoreSlim loadAsyncLock = new SemaphoreSlim(1, 1);
    
    /// <summary>
    /// Read outside the lock as a fast path and checked again inside it; it is set only after the
    /// dictionary has been assigned.
    /// </summary>
    private static bool isCacheLoaded = false;

    /// <summary>
    /// Replaced as a whole by the deserialized dictionary; until a load succeeds it stays empty, so
    /// lookups return null.
    /// </summary>
    private static Dictionary<string, CachedObjectDescriptor> cacheDescByName = new Dictionary<string, CachedObjectDescriptor>();

    internal static async Task EnsureLoadedAsync(CancellationToken token) {
        if (isCacheLoaded) {
            return;
        }
        // lock the other calls until the cache is completely loaded so nobody reads a partial cache
        await loadAsyncLock.WaitAsync(token);            
        try {
            // A caller that waited while another caller finished loading returns here without
            // reading the resource again.
            if (isCacheLoaded) {
                return;
            }
            using var stream = typeof(SalesforceCacheService).Assembly.
                GetManifestResourceStream("Morph.DataDrivers.Salesforce.cache.gz");
            if(stream == null) 
                throw new Exception("A stream is missing for the resource Morph.DataDrivers.Salesforce.cache.gz");
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
            // Only the first entry whose name ends in .json, ignoring case, is read; any other
            // entries are ignored.
            var entryJson = zip.Entries.FirstOrDefault(e => e.Name?.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase) == true);
            if(entryJson == null) 
                throw new Exception("Cache JSON file not found while decompressing the embedded archive Morph.DataDrivers.Salesforce.cache.gz");
            using var entryStream = entryJson.Open();
            using var streamReader = new StreamReader(entryStream);
            using JsonReader jw = new JsonTextReader(streamReader);
            // Reference preservation lets the JSON rebuild shared and cyclic references between
            // descriptors, such as two objects that each list the other as related.
            var parser = JsonSerializer.Create(new JsonSerializerSettings() {
                PreserveReferencesHandling = PreserveReferencesHandling.All, 
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                Formatting = Formatting.Indented,
                MaxDepth = 1024
            });
            cacheDescByName = parser.Deserialize<Dictionary<string, CachedObjectDescriptor>>(jw)!;
            // Reached only after a complete deserialize; a cancellation caught below leaves the
            // flag false, so a later call retries the load.
            isCacheLoaded = true;
        } 
        catch(TaskCanceledException) {
        }
        finally {
            // Runs on success, on failure and on cancellation, so waiting callers are never left
            // blocked.
            loadAsyncLock.Release();
        }
    }

    public SalesforceCacheService() {
        
    }

    /// <summary>
    /// Before returning queries the cache for the object descriptor.
    /// </summary>
    public async Task<CachedObjectDescriptor?> GetCachedDescriptor(string objectName, CancellationToken token) {
        await EnsureLoadedAsync(token);
        // The name must match a key exactly as stored, since the deserialized dictionary uses the
        // default case-sensitive comparer.
        return cacheDescByName.TryGetValue(objectName, out var c) ? c  : null;
    }

    /// <summary>
    /// Converts the descriptor and stores it in this cache. A descriptor whose
    /// qualified name is already cached is returned from the cache as it is.
    /// </summary>
    public async Task<CachedObjectDescriptor> ToCachedObjectAsync(SalesforceObjectDescriptor descriptor, CancellationToken token) {
        if(descriptor == null) 
            return null!;
        // Objects already converted by this instance are reused, so an object reached through
        // several relationships ends up as one shared descriptor.
        if(cache.TryGetValue(descriptor.QualifiedApiName, out var cached)) {
            return cached;
        }
        var cachedDescriptor = new CachedObjectDescriptor() {
            Timestamp = DateTime.UtcNow,
            FieldNames = descriptor.FieldNames,            
            QualifiedApiName = descriptor.QualifiedApiName,            
        };
        // Stored before the relationships are walked, so a cycle that leads back here finds this
        // entry and returns it while its relationships are still being filled, which stops the
        // recursion.
        cache[descriptor.QualifiedApiName] = cachedDescriptor;
        
        // Look ahead or fill child and parent relationships
        foreach (var childRelation in descriptor.ChildRelationships) {
            // Each related object is converted recursively, and the results are kept in the order
            // the relationship returned them.
            var objects = await childRelation.GetRelatedObjects(false, token);
            List<CachedObjectDescriptor> related = new List<CachedObjectDescriptor>();
            foreach (var r in objects) {
                var o = await ToCachedObjectAsync(r, token);                
                related.Add(o);
            }
            cachedDescriptor.ChildRelationships.Add(new CachedRelationDescriptor() {
                RelationshipName = childRelation.RelationshipName,
                FieldName = childRelation.FieldName,
                Timestamp = DateTime.UtcNow,
                RelatedObjects = related.ToArray(),
            });
        }                
        foreach (var parentRelation in descriptor.ParentRelationships) {
            var objects = await parentRelation.GetRelatedObjects(false, token);
            List<CachedObjectDescriptor> related = new List<CachedObjectDescriptor>();
            foreach (var r in objects) {
                var o = await ToCachedObjectAsync(r, token);                
                related.Add(o);
            }
            cachedDescriptor.ParentRelationships.Add(new CachedRelationDescriptor() {
                RelationshipName = parentRelation.RelationshipName,
                FieldName = parentRelation.FieldName,
                Timestamp = DateTime.UtcNow,
                RelatedObjects = related.ToArray(),
            });
        }        
        return cachedDescriptor;
    }
    
    /// <summary>
    /// Converts the cached object back to a SalesforceObjectDescriptor whose
    /// relationships are resolved through the given explorer.
    /// </summary>
    public SalesforceObjectDescriptor FromCachedObject(CachedObjectDescriptor descriptor, SalesforceObjectExplorer resolver) {
        // Only names are carried across: each rebuilt relationship gets the explorer and the
        // related objects' qualified API names, not the nested cached descriptors.
        var fGet = new SalesforceObjectDescriptor(descriptor.QualifiedApiName);
        fGet.FieldNames.AddRange(descriptor.FieldNames);
        foreach (var child in descriptor.ChildRelationships) {
            fGet.ChildRelationships.Add(new SoqlRelationship(resolver, child.RelationshipName, child.FieldName,
                child.RelatedObjects.Select(ro => ro.QualifiedApiName).ToArray()));                
        }
        foreach (var parent in descriptor.ParentRelationships) {
            fGet.ParentRelationships.Add(new SoqlRelationship(resolver, parent.RelationshipName, parent.FieldName,
                parent.RelatedObjects.Select(ro => ro.QualifiedApiName).ToArray()));                
        }
        return fGet;
    }
}
