namespace Morph.Server.BusinessLogic.Boards.SpeedDial;

/// <summary>
/// Represents a parameter for a <see cref="SpeedDialCatalogItem"/>.
/// </summary>
public class SpeedDialCatalogParameter
{
    /// <summary>
    /// Creates a deep copy of this instance.
    /// </summary>
    public SpeedDialCatalogParameter Clone()
    {
        // Copying the array keeps edits to the clone out of the source. A null Values array
        // becomes empty instead of staying null.
        return new SpeedDialCatalogParameter
        {
            Name = Name,
            Values = (string[]?)Values?.Clone() ?? System.Array.Empty<string>()
        };
    }

    /// <summary>
    /// The name of the parameter.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Value(s) for the parameter, usually only 1, but can
    /// hold multiple in the case of *and*ed numeric parameters.
    /// </summary>
    public string[] Values { get; set; } = [];
}
