/*
 * Metric board section with an optional row count.
 */
namespace Morph.CSContracts.Boards.Metric;

public class MetricSection : BoardSectionWithItems {
    public int? RowCount { get; set; }

    /// <summary>
    /// A new set is built on each read, so changing it does not alter the allowed types.
    /// </summary>
    public override HashSet<Type> AllowedItemTypes => [
        typeof(SharedMemorySectionItem),
        typeof(MetricSectionItem),
        typeof(BoardSectionPlaceholderItem)
    ];
}
