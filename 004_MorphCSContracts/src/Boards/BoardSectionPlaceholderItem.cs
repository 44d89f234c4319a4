/*
 * Concrete board item with no data of its own, the simplest item subtype.
 */
namespace Morph.CSContracts.Boards;

public class BoardSectionPlaceholderItem : BoardSectionItem
{
    public BoardSectionPlaceholderItem()
    {
    }
}
