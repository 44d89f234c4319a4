namespace Morph.Server.BusinessLogic.Boards;

/// <summary>
/// Represents an empty banner item that can be used for visual layout
/// spacing and separation within a section.
/// </summary>
public class BoardSectionPlaceholderItem : BoardSectionItem
{
}
