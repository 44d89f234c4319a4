namespace Morph.Server.BusinessLogic.Boards;

/// <summary>
/// Base class of all BoardSection items. These items are placed within the section's
/// item area and within that context are arranged horizontally.
/// </summary>
public abstract class BoardSectionItem
{
}
