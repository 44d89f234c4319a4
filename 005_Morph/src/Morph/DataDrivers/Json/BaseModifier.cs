using Morph.CSContracts.Exceptions;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Morph.CSContracts;
using Morph.DataDrivers.Json.JsonPath;

namespace Morph.DataDrivers.Json;

/// <summary>
/// A base class for JSON updaters.
/// </summary>
public class BaseModifier
{
    readonly SimpleJsonPath _path;
    readonly bool _insertOadatesAsDates;
    /// <summary>
    /// The initializer is always overwritten by the constructor; the effective default comes from
    /// the caller.
    /// </summary>
    readonly bool _failOnMissingPath = true;

    /// <summary>
    /// Subclasses may change this before Modify runs; it is read each time the writer is created.
    /// </summary>
    protected bool _indentResultJson = true;

    /// <summary>
    ///     Initializes a new instance of the <see cref="BaseModifier" /> class.
    /// </summary>
    /// <param name="jsonPath">The JSON path.</param>
    /// <param name="insertOadatesAsDates">
    ///     Specifies whether or not OLE-date values should be converted into
    ///     DateTimes.
    /// </param>
    /// <param name="failOnMissingJsonPath">Specifies if an error should be raised if any portion of the JSON path is missing.</param>
    public BaseModifier(string jsonPath, bool insertOadatesAsDates, bool failOnMissingJsonPath) : this(SimpleJsonPath.Parse(jsonPath), insertOadatesAsDates, failOnMissingJsonPath)
    {
    }

    public BaseModifier(SimpleJsonPath jsonPath, bool insertOadatesAsDates, bool failOnMissingJsonPath)
    {
        _path = jsonPath;
        _insertOadatesAsDates = insertOadatesAsDates;
        _failOnMissingPath = failOnMissingJsonPath;
    }

    /// <summary>
    ///     Modifies the specified json.
    /// </summary>
    /// <param name="json">The json.</param>
    /// <returns>A source JSON string.</returns>
    public string Modify(string json)
    {
        var root = JsonElementHelpers.ParseJson(json, true);
        using var writeStream = new JsonElementWriter(_insertOadatesAsDates, _indentResultJson);
        _ModifyInternal(root, writeStream);
        return writeStream.GetJson();
    }

    void _ThrowPathNotFound()
    {
        throw new Exception("At least one element of the specified path '" + _path.ToPath() + "' was not found in the source data structure.");
    }

    /// <summary>
    /// Modifies the internal.
    /// </summary>
    /// <param name="rootElement">Root element of the source json</param>
    /// <param name="writer">Json element writer</param>
    /// <exception cref="Exception">Pointer is missing in the input Json structure, or any other case of abnormal termination.</exception>
    void _ModifyInternal(JsonElement rootElement, JsonElementWriter writer)
    {
        // Only an object or array root can be walked by a path; a bare value at the root is
        // refused.
        if (!JsonElementHelpers.IsContainerElement(rootElement))
            throw new Exception("Invalid System.Text.Json.RootElement. Only root nodes of Array or Objects ValueKind are allowed.");

        if (_path == null)
        {
            // A null path results in a straight copy of the nodes.
            writer.WriteElement(rootElement, false);
        }
        else if (_path.IsRootPath)
        {
            // The root-specific hook gets the first chance, then the generic element hook; if
            // neither handles it the root is copied unchanged.
            if (_HandleMatchingRootElement(rootElement, writer))
                return;
            if (_HandleMatchingElement(rootElement, writer))
                return;
            writer.WriteElement(rootElement, false);
        }
        else
        {
            // everything else is an array or property
            _ProcessJsonPath(rootElement, writer, _path.FirstPathPartPointer, false);
        }
    }

    /// <summary>
    /// Processes general JSON content against a JSON path.
    /// </summary>
    /// <param name="element">The JSON element</param>
    /// <param name="writer">The destination writer</param>
    /// <param name="pathPart">A pointer to the part of the path the current node corresponds to</param>
    /// <param name="isArrayItem">Indicates whether the JSON element is an array item or not</param>
    /// <exception cref="Exception">Pointer is missing in the input Json structure, or any other case of abnormal termination.</exception>
    void _ProcessJsonPath(JsonElement element, JsonElementWriter writer, ISimpleJsonPathPointer pathPart, bool isArrayItem)
    {
        // The writer emits a full copy of the document as it walks; nodes off the path are copied
        // verbatim and only the matched node goes through the handler hooks.
        switch (element.ValueKind)
        {
            case JsonValueKind.Array:
            {
                // An array reached by a property segment means the path does not match here; with
                // failing disabled the array is copied unchanged.
                if (!pathPart.IsArrayPart)
                {
                    if (_failOnMissingPath)
                        _ThrowPathNotFound();

                    writer.WriteElement(element, false);
                }
                else
                {
                    // process array
                    _ProcessArray(element, writer, pathPart);
                }

                break;
            }
            case JsonValueKind.Object:
            {
                if (!pathPart.IsPropertyPart)
                {
                    if (_failOnMissingPath)
                        _ThrowPathNotFound();

                    writer.WriteElement(element, false);
                }
                else
                {
                    // process object
                    _ProcessObjectOnPath(element, writer, pathPart);
                }

                break;
            }
            default:
            {
                // A scalar reached while path segments remain means the path ends early; the value
                // is copied, or the walk fails when failing on missing paths is enabled.
                if (JsonElementHelpers.IsValueElement(element))
                {
                    if (_failOnMissingPath)
                        _ThrowPathNotFound();
                    writer.WriteElement(element, isArrayItem);
                    break;
                }

                throw new SystemFailureException("Unexpected JSON element kind encountered while handling a JSON path: " + element.ValueKind.ToString());
            }
        }
    }

    /// <summary>
    /// Processes a JSON node corresponding to a path part.
    /// </summary>
    /// <param name="element">The JSON element.</param>
    /// <param name="writer">The destination writer.</param>
    /// <param name="pathPart">A pointer to the part of the path the current node corresponds to.</param>
    /// <exception cref="Exception">Pointer is missing in the input Json structure, or any other invalid operation.</exception>
    /// <exception cref="SystemFailureException">Unexpected type of a pathPart passed</exception>
    protected virtual void _ProcessObjectOnPath(JsonElement element, JsonElementWriter writer, ISimpleJsonPathPointer pathPart)
    {
        writer.WriteStartObject();

        var path_found = false;
        // Callers only reach this method after IsPropertyPart was checked, so a missing name
        // indicates an internal inconsistency.
        if (!pathPart.TryGetPropertyName(out var partName))
            throw new SystemFailureException("Can't not get property name for a SimpleJsonPathItem expected to be a property");

        var nextPartPointer = pathPart.NextPartPointer;
        foreach (var child in element.EnumerateObject())
        {
            if (child.Name == partName)
            {
                path_found = true;

                // On the last segment the property hook runs first; only if it declines is the
                // name written and the value offered to the element hook, so a property handler
                // that returns true must write the name itself, or omit it to delete.
                if (pathPart.IsLastPart)
                {
                    if (!_HandleMatchingProperty(child, writer))
                    {
                        writer.WritePropertyName(child.Name);
                        // not handled as a property - copy target
                        if (!_HandleMatchingElement(child.Value, writer))
                            writer.WriteElement(child.Value, false);
                    }
                }
                else
                {
                    // Not last part
                    writer.WritePropertyName(child.Name);
                    _ProcessJsonPath(child.Value, writer, nextPartPointer, false);
                }

                continue;
            }

            // Sibling handling applies only at the last segment; at intermediate levels siblings
            // are always copied.
            if (!pathPart.IsLastPart || !_HandleSiblingOfMatchingProperty(child, writer))
                writer.WriteObjectProperty(child);
        }

        // The check happens after all children are written, so a missing property is reported only
        // once the whole object has been scanned.
        if (!path_found && _failOnMissingPath)
            _ThrowPathNotFound();

        writer.WriteEndObject();
    }

    void _ProcessArray(JsonElement element, JsonElementWriter writer, ISimpleJsonPathPointer pathPart)
    {
        var isLast = pathPart.IsLastPart;

        var foundAtLeastOne = false;

        var nextPart = pathPart.NextPartPointer;

        // array
        writer.WriteStartArray();

        // Every item of a matched array is treated as matching, so one path can affect many nodes.
        foreach (var child in element.EnumerateArray())
        {
            foundAtLeastOne = true;

            if (isLast)
            {
                if (!_HandleMatchingArrayItem(child, writer))
                    // not array item - copy target
                    if (!_HandleMatchingElement(child, writer))
                        // not array item or element - copy target
                        writer.WriteArrayItem(child);
            }
            else
            {
                // Not last part
                _ProcessJsonPath(child, writer, nextPart, true);
            }
        }

        // Handle cases where an array path item is referenced and the array is empty.
        if (!foundAtLeastOne)
        {
            // An empty array at the last segment is not a missing path; it still reaches the
            // empty-array hook so subclasses can act on it.
            if (!pathPart.IsLastPart && _failOnMissingPath)
                _ThrowPathNotFound();

            _HandleEmptyArray(element, writer);
        }

        writer.WriteEndArray();
    }

    protected virtual bool _HandleMatchingRootElement(JsonElement element, JsonElementWriter writer)
    {
        return false;
    }

    protected virtual bool _HandleMatchingElement(JsonElement element, JsonElementWriter writer)
    {
        return false;
    }

    protected virtual void _HandleEmptyArray(JsonElement element, JsonElementWriter writer)
    {
    }

    protected virtual bool _HandleMatchingArrayItem(JsonElement element, JsonElementWriter writer)
    {
        return false;
    }

    protected virtual bool _HandleMatchingProperty(JsonProperty property, JsonElementWriter writer)
    {
        return false;
    }

    protected virtual bool _HandleSiblingOfMatchingProperty(JsonProperty property, JsonElementWriter writer)
    {
        return false;
    }
}
