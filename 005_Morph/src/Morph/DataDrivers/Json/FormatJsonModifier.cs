using System.Text.Json;

namespace Morph.DataDrivers.Json;

/// <summary>
/// Rewrites a JSON structure, optionally indenting it.
/// </summary>
public class FormatJsonModifier : BaseModifier
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FormatJsonModifier"/> class.
    /// </summary>
    public FormatJsonModifier(bool indentResultJson) : base((JsonPath.SimpleJsonPath)null, false, false)
    {
        // This is the only effect of this modifier: with a null path the base class copies the
        // document, and only the indentation changes.
        _indentResultJson = indentResultJson;
    }

    /// <summary>
    /// Formats the json.
    /// </summary>
    /// <param name="sourceJson">The source json.</param>
    /// <returns>A formatted JSON string.</returns>
    public string FormatJson(string sourceJson)
    {
        return Modify(sourceJson);
    }
}
