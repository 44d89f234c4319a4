/*
 * Discovers Salesforce objects and builds their SalesforceObjectDescriptor schemas through the
 * driver. ListAvailableObjects pages through a query of object API names. DescribeObject checks a
 * per-instance memory cache and then, if allowed, a cache shared across instances. It then asks
 * the driver for metadata and passes the cached timestamp, so an unchanged object can come back as
 * a 304. JsonToDescriptor converts fresh metadata and maps field types through KnownFieldValue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Salesforce
{
  public class SalesforceObjectExplorer
  {
    private readonly SalesforceDriver driver;
    /// <summary>
    /// Static, so every explorer instance reads the same cached descriptors.
    /// </summary>
    private readonly static SalesforceCacheService _cache = new SalesforceCacheService();

    /// <summary>
    /// This class only adds entries here, so a described object is served from memory for the life
    /// of the instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, SalesforceObjectDescriptor> _memoryCache = new ConcurrentDictionary<string, SalesforceObjectDescriptor>();


    public SalesforceObjectExplorer(SalesforceDriver driver)
    {
      this.driver = driver;
    }


    public async Task<List<string>> ListAvailableObjects(System.Threading.CancellationToken token)
    {
      var resultFieldNames = new HashSet<string>();
      const int maxResultCount = 200;
      var sampleOffset = 0;
      var moreSamplesPresent = default(bool);

      do
      {
        token.ThrowIfCancellationRequested();
        moreSamplesPresent = false;

        var result = await this.driver.ExecuteQuery($"SELECT {SalesforceSupport.FieldObject_QualifiedApiName} FROM {SalesforceSupport.FieldObject_QualifiedApiName} LIMIT {maxResultCount + 1} OFFSET {sampleOffset}", false, token);
        var qualifiedApiNameField = result.FirstOrDefault(field => field.Name == SalesforceSupport.FieldObject_QualifiedApiName);

        if (qualifiedApiNameField != null)
        {
          // At most maxResultCount rows per page are kept, and blank names are skipped.
          for (var records = 0; records < System.Math.Min(qualifiedApiNameField.Length, maxResultCount); records++)
          {
            if (!string.IsNullOrWhiteSpace(qualifiedApiNameField[records].Content))
            {
              resultFieldNames.Add(qualifiedApiNameField[records].Content);
            }
          }

          sampleOffset += maxResultCount;
          // For example, a page of 201 rows keeps 200, moves the offset to 200 and loops, while a
          // page of 150 rows ends the loop. A missing name column also ends it.
          moreSamplesPresent = qualifiedApiNameField.Length >= maxResultCount;
        }
      }
      while (moreSamplesPresent);

      // The HashSet drops duplicate names, so the order of the list is not guaranteed.
      return resultFieldNames.ToList();
    }


    private async Task<(SalesforceObjectDescriptor, DateTime?)> GetCachedDescriptor(string objectName, System.Threading.CancellationToken token)
    {
      var cachedObject = await SalesforceObjectExplorer._cache.GetCachedDescriptor(objectName, token);

      if (cachedObject == null)
      {
        return (null, null);
      }

      return (SalesforceObjectExplorer._cache.FromCachedObject(cachedObject, this), cachedObject.Timestamp);
    }


    public async Task<SalesforceObjectDescriptor> DescribeObject(string salesforceObjectName, bool allowBuiltinCache, System.Threading.CancellationToken token)
    {
      if (this._memoryCache.TryGetValue(salesforceObjectName, out var memoryCachedObject))
      {
        return memoryCachedObject;
      }

      SalesforceObjectDescriptor diskCachedObject = default;
      var cachedObjectTimestamp = default(DateTime?);

      if (allowBuiltinCache)
      {
        (diskCachedObject, cachedObjectTimestamp) = await this.GetCachedDescriptor(salesforceObjectName, token);
      }

      // A 304 reply returns the cached descriptor without adding it to the memory cache, so a
      // later call goes through the cache and the driver again.
      try
      {
        // The cached timestamp is sent only when a cached descriptor was actually found, so a 304
        // reply has something to fall back to.
        var description = await this.driver.DescribeObjectMetadata(salesforceObjectName, diskCachedObject == null ? default : cachedObjectTimestamp, token);
        var freshObject = this.JsonToDescriptor(salesforceObjectName, description);

        // If another call stored this name first, TryAdd keeps that entry, and this call still
        // returns its own fresh descriptor.
        this._memoryCache.TryAdd(salesforceObjectName, freshObject);

        return freshObject;
      }
      catch (ApiException exception) when (exception.Code == 304)
      {
        // return previously cached record as it's the latest as per Salesforce
        return diskCachedObject;
      }
    }


    /// <summary>
    /// Scans the enum's fields by reflection for one whose EnumMember value equals the type string,
    /// ignoring case. For example, "picklist" yields SfPicklist, while an unrecognised or null type
    /// yields null.
    /// </summary>
    private SalesforceObjectDescriptor.FieldType? KnownFieldValue(string apifieldName)
    {
      var matchingPair = typeof(SalesforceObjectDescriptor.FieldType).GetFields().FirstOrDefault(member =>
      {
        var memberField = member.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault(classCastable => string.Equals(classCastable.Value, apifieldName, StringComparison.OrdinalIgnoreCase));

        return memberField != null;
      });

      return matchingPair?.GetValue(null) as SalesforceObjectDescriptor.FieldType?;
    }

    private SalesforceObjectDescriptor JsonToDescriptor(string qualifiedApiName, JToken descriptionToken)
    {
      var befechitaryRow = new SalesforceObjectDescriptor(qualifiedApiName);

      // Every field with a non-blank name is added to FieldNames even when its type is unknown; a
      // repeated name overwrites its KnownFieldTypes entry.
      foreach (var fieldToken in descriptionToken.SelectTokens("$.fields[*]"))
      {
        var fieldName = fieldToken.SelectToken("$.name")?.ToString();
        var fieldType = fieldToken.SelectToken("$.type")?.ToString();

        if (!string.IsNullOrWhiteSpace(fieldName))
        {
          var knownField = this.KnownFieldValue(fieldType);

          if (knownField != null)
          {
            befechitaryRow.KnownFieldTypes[fieldName] = knownField.Value;
          }

          befechitaryRow.FieldNames.Add(fieldName);
        }
      }

      foreach (var refToken in descriptionToken.SelectTokens($"$.{SalesforceSupport.ReferentialRelationships}[?(@.type=='reference')]"))
      {
        var referenceName = refToken.SelectToken("$.referenceTo")?.ToString();
        var relationshipName = refToken.SelectToken("$.name")?.ToString();

        if (!string.IsNullOrWhiteSpace(referenceName))
        {
          // The recursive path finds nameFields at any depth under this token; if the result is
          // not an array, null is passed as the name fields.
          var referenceFields = refToken.SelectToken("$..contents.nameFields") as JArray;

          befechitaryRow.ParentRelationships.Add(new SoqlRelationship(this, referenceName, relationshipName, referenceFields?.Children().Select(by => by.ToString()).ToArray()));
        }
      }

      foreach (var childToken in descriptionToken.SelectTokens($"$.{SalesforceSupport.ChildRelationships}"))
      {
        var childName = childToken.SelectToken("$.referenceTo")?.ToString();

        if (!string.IsNullOrWhiteSpace(childName))
        {
          // The field may be absent, in which case the single-element array holds null.
          var contingentField = childToken.SelectToken("$.field")?.ToString();

          befechitaryRow.ChildRelationships.Add(new SoqlRelationship(this, childName, null, new[] { contingentField }));
        }
      }

      return befechitaryRow;
    }
  }
}
