/*
 * Holds a request's query parameters in a dictionary and offers a read-only view plus removal by
 * name. The view wraps the same dictionary, so removals made through TryRemove show up in it at
 * once. Keys compare however the supplied dictionary compares them.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;

using Microsoft.Extensions.Primitives;
using System.Collections.ObjectModel;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public class AdaptedQueryCollection : IAdaptedQueryCollection
  {
    private Dictionary<string, StringValues> _store;
    private IReadOnlyDictionary<string, StringValues> _roStore;

    public AdaptedQueryCollection(Dictionary<string, StringValues> dictionary)
    {
      _store = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
      _roStore = new ReadOnlyDictionary<string, StringValues>(_store);
    }

    public IReadOnlyDictionary<string, StringValues> GetDictionary()
    {
      return _roStore;
    }

    /// <summary>
    /// Returns the removed values through value. A missing name gives default StringValues and
    /// false.
    /// </summary>
    public bool TryRemove(string name, out StringValues value)
    {
      if (_store.TryGetValue(name, out var sv))
      {
        _store.Remove(name);
        value = sv;
        return true;
      }
      value = default;
      return false;
    }

    public bool ContainsKey(string name)
    {
      if (name == null)
        throw new ArgumentNullException(nameof(name));
      return _store.ContainsKey(name);
    }
  }
}
