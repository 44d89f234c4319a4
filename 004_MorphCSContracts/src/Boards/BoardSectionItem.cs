/*
 * Abstract base for entries in a section's item list, so only subclasses are built.
 */
namespace Morph.CSContracts.Boards;

public abstract class BoardSectionItem
{
    protected BoardSectionItem()
    {
    }
}
