using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Provides methods to build a URL.
/// </summary>
internal static class UrlQueryBuilder
{
    /// <summary>
    /// Creates a new URL by adding the specified key value to the base URL.
    /// </summary>
    /// <param name="url">The base URL</param>
    /// <param name="key">The key for query string parameter to add.</param>
    /// <param name="value">The value for query string parameter to add.</param>
    /// <returns>The new URL</returns>
    public static string AppendQuery(string url,
        string key,
        string value)
    {
        if (url == null)
        {
            throw new ArgumentNullException(nameof(url));
        }

        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        // An array is no IDictionary, so this calls the private enumerable overload, not the
        // dictionary one.
        return AppendQuery(url, new[] { new KeyValuePair<string, string>(key, value) });
    }

    /// <summary>
    /// Creates a new URL by adding the specified key value pairs to the base URL.
    /// </summary>
    /// <param name="url">The base URL</param>
    /// <param name="keyValues">The key-value pairs for query string parameters to add.</param>
    /// <returns>The new URL</returns>
    public static string AppendQuery(string url,
        IDictionary<string, string> keyValues)
    {
        if (url == null)
        {
            throw new ArgumentNullException(nameof(url));
        }

        if (keyValues == null)
        {
            throw new ArgumentNullException(nameof(keyValues));
        }

        return AppendQuery(url, (IEnumerable<KeyValuePair<string, string>>)keyValues);
    }

    private static string AppendQuery(string url,
        IEnumerable<KeyValuePair<string, string>> keyValues)
    {
        if (url == null)
        {
            throw new ArgumentNullException(nameof(url));
        }

        if (keyValues == null)
        {
            throw new ArgumentNullException(nameof(keyValues));
        }

        // The fragment is split off so new parameters land before it; "a?x=1#f" plus b=2 gives
        // "a?x=1&b=2#f".
        string baseUrl, fragment;
        int fragmentStart = url.IndexOf('#');
        if (fragmentStart == -1)
        {
            fragment = string.Empty;
            baseUrl = url;
        }
        else
        {
            fragment = url.Substring(fragmentStart);
            baseUrl = url.Substring(0, fragmentStart);
        }

        // An existing '?' means the first new pair joins with '&'; after that every pair uses '&'.
        bool containsQuestionMark = (baseUrl.IndexOf('?') != -1);

        // Builds the query string directly.
        var newUrlBuilder = new StringBuilder();
        newUrlBuilder.Append(baseUrl);
        foreach (var pair in keyValues)
        {
            // Values with null is ignored.
            if (pair.Value != null)
            {
                newUrlBuilder.Append(containsQuestionMark ? '&' : '?');
                // Keys and values are percent-escaped, so a value of "a b" is written as "a%20b".
                newUrlBuilder.Append(Uri.EscapeDataString(pair.Key));
                newUrlBuilder.Append('=');
                newUrlBuilder.Append(Uri.EscapeDataString(pair.Value));
                // Only set after a pair is written, so skipped null values never leave a stray '?'
                // behind.
                containsQuestionMark = true;
            }
        }
        newUrlBuilder.Append(fragment);
        return newUrlBuilder.ToString();
    }
}
