using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;

public class HttpMethodAllowance
{
    public HttpMethodAllowance(string httpMethod, HttpMethodUsageRule usageRule, bool isHidden)
    {
        HttpMethod = httpMethod ?? throw new System.ArgumentNullException(nameof(httpMethod));
        UsageRule = usageRule;
        IsHidden = isHidden;
    }

    public string HttpMethod { get; }
    public HttpMethodUsageRule UsageRule { get; }
    public bool IsHidden { get; }
}

/// <summary>
/// Method lookups ignore case. A duplicate method name makes the constructor throw, from
/// ToDictionary.
/// </summary>
public class HttpMethodAllowanceCollection
{
    private readonly HttpMethodAllowance[] _collectionItems;
    private readonly Dictionary<string, HttpMethodAllowance> _collectionItemDictionary;


    public HttpMethodAllowanceCollection(List<HttpMethodAllowance> items)
    {
        if (items == null)
        {
            throw new System.ArgumentNullException(nameof(items));
        }

        _collectionItems = items.ToArray();
        _collectionItemDictionary = items.ToDictionary(x => x.HttpMethod, System.StringComparer.InvariantCultureIgnoreCase);
    }

    public HttpMethodAllowance[] GetVisibleItems()
    {
        return _collectionItems.Where(x => x.IsHidden == false).ToArray();
    }

    public HttpMethodAllowance[] GetAllItems()
    {
        // A copy is returned, so callers cannot change the stored order or items.
        return _collectionItems.ToArray();
    }

    public HttpMethodUsageRule GetHttpMethodAllowance(string httpMethod)
    {
        if (httpMethod == null)
        {
            throw new System.ArgumentNullException(nameof(httpMethod));
        }

        if (!_collectionItemDictionary.TryGetValue(httpMethod, out var item))
        {
            // A method not in the list, such as "TRACE", counts as Disabled, not as
            // hidden-not-allowed.
            return HttpMethodUsageRule.Disabled;
        }

        return item.UsageRule;
    }

    /// <summary>
    /// Checks if the provided HTTP method allowed to be processed
    /// by the global API server settings
    /// </summary>
    public bool IsHttpMethodAllowed(string httpMethod)
    {
        // Only MethodAllowed passes. Disabled and HiddenMethodNotAllowed both refuse.
        return GetHttpMethodAllowance(httpMethod) == HttpMethodUsageRule.MethodAllowed;
    }

    public bool IsEmpty => _collectionItems.Length == 0 && _collectionItemDictionary.Count == 0;
}
