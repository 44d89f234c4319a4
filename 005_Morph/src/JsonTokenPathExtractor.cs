/*
 * Collects every JSON path in a document or token, together with the kinds of token seen at each
 * path. ExtractPaths checks its arguments, parses a string if one is given, and selects the tokens
 * that match a path expression. It walks each selected token recursively with JTokenHelper into a
 * PathCollector, and BuildResults turns each recorded path into a JsonPathInfo. PathCollector maps
 * each path to its structural kind and the set of token types seen there, so an array holding
 * mixed values is reported as Mixed. Cancellation is checked at every token and at every result
 * entry.
 */
using Morph.CSContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Json.JsonPath;
using Morph.DataServices;
using Newtonsoft.Json.Linq;

internal static class JsonTokenPathExtractor
{
    /// <summary>
    /// Values and objects record their token type under the current path. Arrays record theirs and
    /// pass their children the path plus [*]. Properties register their joined path and pass it
    /// down without recording a type. Each path is registered before anything is recorded under it,
    /// which RecordTokenType requires. Example: {"a":[1,"x"]} records Object at the root, Array at
    /// the property's path P, and Integer and String at P[*].
    /// </summary>
    private static void JTokenHelper(PathCollector proc, string tokenPath, JToken token, CancellationToken canc)
    {
        canc.ThrowIfCancellationRequested();
        if (token is JValue)
        {
            proc.RecordTokenType(tokenPath, token.Type);
            return;
        }
        string pathForChildren;
        if (token is JContainer container)
        {
            if (token is JArray arr)
            {
                proc.RecordTokenType(tokenPath, token.Type);
                pathForChildren = proc.AppendPath(tokenPath, arr);
            }
            else if (token is JProperty prop)
            {
                pathForChildren = proc.AppendPath(tokenPath, prop);
            }
            else if (token is JObject)
            {
                proc.RecordTokenType(tokenPath, token.Type);
                // An object's children are properties, which build their own paths, so the object
                // passes its own path unchanged.
                pathForChildren = tokenPath;
            }
            else
            {
                throw new SystemFailureException("Unknown type of JContainer: " + container.GetType().FullName);
            }
            if (token.HasValues)
            {
                foreach (JToken child in token.Children())
                {
                    JTokenHelper(proc, pathForChildren, child, canc);
                }
            }
        }
    }

    public static JsonPathInfo[] ExtractPaths(string jsonString, CancellationToken canc) => ExtractPaths(jsonString, string.Empty, ViewOptions.Default, canc);

    public static JsonPathInfo[] ExtractPaths(string jsonString, ViewOptions settings, CancellationToken canc) => ExtractPaths(jsonString, string.Empty, settings, canc);

    public static JsonPathInfo[] ExtractPaths(JToken jsonToken, CancellationToken canc) => ExtractPaths(jsonToken, string.Empty, ViewOptions.Default, canc);

    public static JsonPathInfo[] ExtractPaths(JToken jsonToken, ViewOptions settings, CancellationToken canc) => ExtractPaths(jsonToken, string.Empty, settings, canc);

    public static JsonPathInfo[] ExtractPaths(string jsonString, string path, ViewOptions settings, CancellationToken canc)
    {
        if (jsonString == null)
        {
            throw new ArgumentNullException(nameof(jsonString));
        }
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        // A parse failure becomes an Exception carrying the parser's error text.
        var parsed = JsonHelper.parseJsonDefault(jsonString);
        if (parsed.IsError)
        {
            throw new Exception("Could not parse JSON: " + parsed.ErrorValue);
        }
        return ExtractPaths(parsed.ResultValue, path, settings, canc);
    }

    public static JsonPathInfo[] ExtractPaths(JToken jsonToken, string path, ViewOptions settings, CancellationToken canc)
    {
        if (jsonToken is null)
        {
            throw new ArgumentNullException(nameof(jsonToken));
        }
        if (path is null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        var getTokensResult = JsonHelper.getJsonTokens(jsonToken, path, false);
        if (getTokensResult.IsError)
        {
            // Without a target path the failure is reported as unparseable input; with one, the
            // message suggests a more general path.
            if (path != string.Empty)
            {
                throw new Exception("JsonPath expression returned no values: " + StringUtil.InDoubleQuotes(path) + ". Please change 'target path' to a more general path and try again");
            }
            else
            {
                throw new Exception($"JsonPath could not parse the file");
            }
        }
        // An empty match is an error only when a target path was given.
        if (path != string.Empty && getTokensResult.ResultValue.Length == 0)
        {
            throw new Exception("JsonPath expression returned no values: " + StringUtil.InDoubleQuotes(path));
        }
        // Result paths carry the target path as their prefix only when editing is allowed;
        // otherwise they start from an empty root.
        string rootName = settings.AllowEdit ? path : string.Empty;
        var proc = new PathCollector(rootName);
        foreach (JToken t in getTokensResult.ResultValue)
        {
            JTokenHelper(proc, rootName, t, canc);
        }
        return proc.BuildResults(settings, canc);
    }

    /// <summary>
    /// Maps each path to its structural kind and to the set of JTokenTypes recorded there; the
    /// constructor adds the root path as Root.
    /// </summary>
    private sealed class PathCollector : Dictionary<string, (JsonPathType type, HashSet<JTokenType> tokenTypes)>
    {
        private readonly string root;
        public PathCollector(string rootName)
        {
            if (rootName == null)
            {
                throw new ArgumentNullException(nameof(rootName));
            }
            root = rootName;
            Add(rootName, (JsonPathType.Root, new HashSet<JTokenType>()));
        }

        /// <summary>
        /// A path may be reached again only with the same kind, which lets repeated array elements
        /// share one entry.
        /// </summary>
        private void AddNewTypeOrFailIfMultipleTypes(string path, JsonPathType type)
        {
            if (!ContainsKey(path))
            {
                Add(path, (type, new HashSet<JTokenType>()));
            }
            else
            {
                if (this[path].type != type)
                {
                    throw new SystemFailureException($"Cannot process the same path {path} as both {this[path].type} and {type}.");
                }
            }
        }

        public string AppendPath(string currPath, JArray currArr)
        {
            string pathForChildren = currPath + "[*]";
            AddNewTypeOrFailIfMultipleTypes(pathForChildren, JsonPathType.Array);
            return pathForChildren;
        }

        public string AppendPath(string currPath, JProperty currProp)
        {
            string pathForChildren = JsonPathHelper.Join(currPath, currProp.Name, true);
            AddNewTypeOrFailIfMultipleTypes(pathForChildren, JsonPathType.Property);
            return pathForChildren;
        }

        /// <summary>
        /// Returns whether the type was new for this path; an unregistered path throws.
        /// </summary>
        public bool RecordTokenType(string path, JTokenType tokenType)
        {
            if (ContainsKey(path))
            {
                return this[path].tokenTypes.Add(tokenType);
            }
            throw new SystemFailureException("Path is not registered");
        }

        /// <summary>
        /// No recorded type gives null. A single type maps Array and Object to themselves, Property
        /// to null, and any other type, such as String or Null, to Value. Two or more types, for
        /// example Integer and String, give Mixed.
        /// </summary>
        private JsonPathTokensType? EstimateTokensType(string path)
        {
            var tokenTypes = this[path].tokenTypes;
            int cnt = tokenTypes.Count;
            if (cnt == 0)
            {
                return null;
            }
            if (cnt == 1)
            {
                switch (tokenTypes.First())
                {
                    case JTokenType.Array:
                        return JsonPathTokensType.Array;
                    case JTokenType.Object:
                        return JsonPathTokensType.Object;
                    case JTokenType.Property:
                        return null;
                    default:
                        return JsonPathTokensType.Value;
                }
            }
            return JsonPathTokensType.Mixed;
        }

        public JsonPathInfo[] BuildResults(ViewOptions settings, CancellationToken canc)
        {
            List<JsonPathInfo> result = new List<JsonPathInfo>(Count);
            foreach ((string tokenPath, (JsonPathType type, _)) in this)
            {
                canc.ThrowIfCancellationRequested();
                var tokensType = EstimateTokensType(tokenPath);
                // With deletion allowed, a property whose values were only arrays is dropped, and
                // its [*] entry represents it.
                if (type == JsonPathType.Property && tokensType == JsonPathTokensType.Array && settings.AllowDelete)
                {
                    continue;
                }
                // An array path with no recorded type, as with [*] under arrays that were all
                // empty, is reported as an array.
                if (type == JsonPathType.Array && tokensType == null)
                {
                    tokensType = JsonPathTokensType.Array;
                }
                // Without a header, the root is reported as Root whatever types were recorded for
                // it.
                if (tokenPath == root && !settings.ShowHeader)
                {
                    tokensType = JsonPathTokensType.Root;
                }
                // Paths whose kind is still null are left out of the result.
                if (tokensType != null)
                {
                    result.Add(new JsonPathInfo(tokenPath, type, tokensType.Value));
                }
            }
            return result.ToArray();
        }
    }
}
