using System.Text.Json;

namespace Morph.DataDrivers.Json;

/// <summary>
/// Removes a node specified by a JSON path from a JSON structure.
/// </summary>
public class DeleteNodeModifier : BaseModifier
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteNodeModifier"/> class.
    /// </summary>
    /// <param name="jsonPath">The path to identify the node to remove.</param>
    /// <param name="failOnMissingJsonPath">Specifies whether the modification should fail if the JSON path doesn't reference an existing node.</param>
    /// <exception cref="ArgumentNullException"><paramref name="jsonPath"/> cannot be null.</exception>
    public DeleteNodeModifier(string jsonPath, bool failOnMissingJsonPath) : base(jsonPath, false, failOnMissingJsonPath)
    {
        if (jsonPath == null)
            throw new ArgumentNullException(nameof(jsonPath));
    }

    /// <summary>
    /// Modifies the specified json.
    /// </summary>
    /// <param name="sourceJson">The json.</param>
    /// <returns>A source JSON string free of the node.</returns>
    public string DeleteNode(string sourceJson)
    {
        return Modify(sourceJson);
    }

    /// <summary>
    /// Deleting at the root path is always refused, since there would be no document left to write.
    /// </summary>
    protected override bool _HandleMatchingRootElement(JsonElement element, JsonElementWriter writer)
    {
        throw new Exception("You cannot delete the root node of a Json structure.");
    }

    /// <summary>
    /// Returning true without writing anything drops the item from the output array.
    /// </summary>
    protected override bool _HandleMatchingArrayItem(JsonElement element, JsonElementWriter writer)
    {
        // do nothing with the array item, hence deleting it
        return true;
    }

    /// <summary>
    /// Returning true before the name is written drops both the name and the value.
    /// </summary>
    protected override bool _HandleMatchingProperty(JsonProperty property, JsonElementWriter writer)
    {
        // do nothing with the property, hence deleting it
        return true;
    }
}
