#pragma warning disable CS0162, CS0219, CS0414, CS1998
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.Json.Parsers;

/// <summary>
/// A simple parser engine that extracts the Flat File format for JSON data by recursively
/// iterating through the JSON tree and accumulating the values that are parsed by the extractor.
/// </summary>
internal sealed class JsonRecordParser : JsonParserBase
{
    /// <summary>
    /// Constructor
    /// </summary>
    public JsonRecordParser()
    {
    }

    /// <summary>
    /// Parses the list of JTokens, starting from an empty source path.
    /// </summary>
    /// <param name="jTokens">The tokens to process.</param>
    /// <param name="cancellationToken">Token to monitor for cancellation.</param>
    protected override void _ProcessJTokens(IList<JToken> jTokens,
        CancellationToken cancellationToken)
    {
        ProcessPrimitiveJTokens(jTokens, string.Empty, cancellationToken);
    }

    /// <summary>
    /// Processes a list of tokens, descending into objects and arrays.
    /// </summary>
    private void ProcessPrimitiveJTokens(IList<JToken> jTokens,
        string sourcePath, CancellationToken cancellationToken)
    {
        const char CHR_PATH_SEPARATOR = '.';

        // Add in object if it's an array
        string nextSourcePath = jTokens is JArray ? sourcePath + CHR_PATH_SEPARATOR
            : sourcePath;

        // If the tokens are from an array, call the start method before the recursion
        if (jTokens is JArray)
        {
            columnBuilder.SourceStart(nextSourcePath, false);
        }

        // If array is empty, retain source path values for it
        if (jTokens is JArray && jTokens.Count == 0)
        {
            columnBuilder.ArrayIsEmpty(nextSourcePath);
            return;
        }

        for (int i = 0; i < jTokens.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            JToken childToken = jTokens[i];
            switch (childToken)
            {
                case JValue jValue:

                    columnBuilder.ColumnValue(jValue, nextSourcePath);

                    break;

                case JObject jObject:
                    ProcessImmediateChildrenOfJObject(jObject, nextSourcePath
                        , cancellationToken);
                    break;

                case JArray jArray:
                    ProcessPrimitiveJTokens(jArray, nextSourcePath
                        , cancellationToken);
                    break;
            }

            continue;
        }

        return;
    }

    /// <summary>
    /// Processes the properties of a JObject: primitive values first, then nested containers.
    /// </summary>
    private void ProcessImmediateChildrenOfJObject(JObject jObject, string sourcePath,
        CancellationToken cancellationToken)
    {
        List<JValue> jValues = new List<JValue>();
        List<string> jValueSourcePaths = new List<string>();
        List<(string, JContainer)> nonJValues = new List<(string, JContainer)>();
        IEnumerable<JProperty> properties = jObject.Properties();
        foreach (JProperty property in properties)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string childSourcePath = JsonPathHelper.Join(sourcePath,
                property.Name, true);
            // Simple sorting pass to accumulate primitive JValues, separate from containers
            if (property.Value is JValue propertyValueAsJValue)
            {
                jValues.Add(propertyValueAsJValue);
                jValueSourcePaths.Add(childSourcePath);
            }
            else if (property.Value is JContainer propertyValueAsJContainer)
            {
                nonJValues.Add((childSourcePath, propertyValueAsJContainer));
            }
        }

        // An object with no properties still gets a SourceStart at its own path, so empty objects
        // are recorded.
        if (properties.Any() == false)
        {
            columnBuilder.SourceStart(sourcePath, false);
        }

        columnBuilder.ColumnValue(jValues, jValueSourcePaths);

        if (nonJValues.Count > 0)
        {
            // The ObjectSourceStart and ObjectSourceEnd calls bracket nested processing and must
            // stay paired, both taking the same list of primitive paths.
            columnBuilder.ObjectSourceStart(jValueSourcePaths);

            for (int i = 0; i < nonJValues.Count; i++)
            {
                switch (nonJValues[i].Item2)
                {
                    case JArray propertyValueAsJArray:
                        ProcessPrimitiveJTokens(propertyValueAsJArray
                            , nonJValues[i].Item1, cancellationToken);
                        break;

                    case JObject propertyValueJObject:
                        ProcessImmediateChildrenOfJObject(propertyValueJObject
                            , nonJValues[i].Item1, cancellationToken);
                        break;
                }
            }
            columnBuilder.ObjectSourceEnd(jValueSourcePaths);
        }

        return;
    }
}
