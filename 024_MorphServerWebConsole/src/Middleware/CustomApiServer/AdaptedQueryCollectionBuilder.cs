/*
 * Builds an AdaptedQueryCollection from either a plain dictionary or an ASP.NET Core
 * IQueryCollection. Entries are copied into a new case-insensitive dictionary, so later lookups
 * and removals ignore case. Both overloads reject null.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public static class AdaptedQueryCollectionBuilder
  {
    public static IAdaptedQueryCollection Build(Dictionary<string, StringValues> queryDictionary)
    {
      if (queryDictionary == null)
        throw new ArgumentNullException(nameof(queryDictionary));

      return BuildFromEnumeration(queryDictionary);
    }

    private static IAdaptedQueryCollection BuildFromEnumeration(IEnumerable<KeyValuePair<string, StringValues>> queryDictionary)
    {
      var dictionary = new Dictionary<string, StringValues>(StringComparer.InvariantCultureIgnoreCase);

      foreach (var kvp in queryDictionary)
      {
        // Indexer assignment makes keys that differ only by case overwrite each other, e.g. "Id"
        // then "id" leaves one entry holding the second value.
        dictionary[kvp.Key] = kvp.Value;
      }

      return new AdaptedQueryCollection(dictionary);
    }

    public static IAdaptedQueryCollection Build(IQueryCollection queryCollection)
    {
      if (queryCollection == null)
        throw new ArgumentNullException(nameof(queryCollection));

      return BuildFromEnumeration(queryCollection);
    }
  }
}
