using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Workflow.Suggestions
{
  /// <summary>
  /// Represents an item in a suggestion list
  /// </summary>
  internal class SuggestionListItem
  {
    /// <summary>
    /// Pairs a field with the suggestions found for it; the array may be empty when the analysis
    /// found nothing.
    /// </summary>
    public SuggestionListItem(Field field, SuggestionBase[] suggestions)
    {
      Field = field;
      Suggestions = suggestions;
    }

    /// <summary>
    /// Gets or sets the field
    /// </summary>
    public Field Field { get; init; }

    /// <summary>
    /// Gets or sets the suggestions
    /// </summary>
    public SuggestionBase[] Suggestions { get; init; } = [];

    /// <summary>
    /// Gets the column name
    /// </summary>
    public string ColumnName { get => Field.Name; }

    /// <summary>
    ///  Gets the "Suggestion" count
    /// </summary>
    public int SuggestionCount
    { get => CollectionUtil.IsListNullOrEmpty(Suggestions) ? 0 : Suggestions.Length; }
  }
}
