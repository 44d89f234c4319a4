namespace Morph.CSContracts.ActionCategories;

/// <summary>
/// Tags are matched against search terms. A call with no tags gives an empty array.
/// </summary>
public class ActionCategory(string name, string description, params string[] tags)
{
    /// <summary>
    ///     Name of the category.
    /// </summary>
    public string Name { get; set; } = name;

    /// <summary>
    ///     User-friendly description of the action.
    /// </summary>
    public string Description { get; set; } = description;

    /// <summary>
    ///     A descriptive categories tag that is used when searching for the appropriate actions.
    /// </summary>
    public string[] Tags { get; set; } = tags;
}
