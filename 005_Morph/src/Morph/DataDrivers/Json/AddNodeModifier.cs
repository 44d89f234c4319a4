using System.Text.Json;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.Json;

/// <summary>
/// Adds a node to an existing parent JSON node, specified by a path.
/// </summary>
public class AddNodeModifier : BaseModifier
{
    readonly string _newNodeName;
    Cell _newValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="AddNodeModifier"/> class.
    /// </summary>
    /// <param name="parentJsonPath">The JSON path of the parent node.</param>
    /// <param name="newNodeName">The name of the new JSON node being added.</param>
    /// <param name="insertOadatesAsDates">If set to <c>true</c>, inserts OADates as dates.</param>
    /// <param name="failOnMissingJsonPath">If set to <c>true</c>, fails on missing node path.</param>
    /// <exception cref="ArgumentNullException"><paramref name="parentJsonPath"/> cannot be null.</exception>
    public AddNodeModifier(string parentJsonPath, string newNodeName, bool insertOadatesAsDates, bool failOnMissingJsonPath)
    : base(parentJsonPath, insertOadatesAsDates, failOnMissingJsonPath)
    {
        if (parentJsonPath == null)
            throw new ArgumentNullException(nameof(parentJsonPath));

        newNodeName.EnsureNonEmptyStringArgument(nameof(newNodeName));

        _newNodeName = newNodeName;
    }

    /// <summary>
    /// Processes the sourceJson, adding the new node
    /// with the newValue value under the specified path.
    /// </summary>
    /// <param name="sourceJson">The source json.</param>
    /// <param name="newValue">The new value.</param>
    /// <returns>System.String.</returns>
    /// <exception cref="ArgumentNullException">newValue cannot be null.</exception>
    public string AddNode(string sourceJson, Cell newValue)
    {
        if (newValue == null)
            throw new ArgumentNullException(nameof(newValue));

        // The value is kept in a field because the callback that writes it has no parameter for
        // it; instances are therefore not safe to share between concurrent calls.
        _newValue = newValue;

        return Modify(sourceJson);
    }

    /// <inheritdoc />
    protected override bool _HandleMatchingElement(JsonElement element, JsonElementWriter writer)
    {
        // Only an object parent can take a named child; arrays and scalar values at the path are
        // rejected rather than converted.
        if (element.ValueKind != JsonValueKind.Object)
            throw new Exception("Unable to merge data at the specified path. Source value type is: "
                                        + element.ValueKind + ". Target type value is: object.");

        writer.WriteStartObject();
        // The object is rewritten child by child, so a name clash is detected before the new
        // property is written and the output never holds duplicate keys.
        foreach (var childElement in element.EnumerateObject())
        {
            // An existing child with the same name aborts the whole operation instead of
            // overwriting it.
            if (childElement.Name == _newNodeName)
                throw new Exception(
                    "The requested operation not allowed: the parent node already contains a child node with the name '"
                    + _newNodeName + "'.");

            writer.WriteObjectProperty(childElement);
        }

        // The new node is always appended after the existing children, just before the object is
        // closed.
        writer.WritePropertyName(_newNodeName);
        writer.WriteNewValue(_newValue);

        writer.WriteEndObject();

        return true;
    }
}
