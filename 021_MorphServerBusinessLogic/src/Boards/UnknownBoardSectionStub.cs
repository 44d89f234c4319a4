namespace Morph.Server.BusinessLogic.Boards;

/// <summary>
/// Represents a section found within the StandardBoard.jsonx schema file that is
/// not known by this MorphWorkbench software. This can happen occasionally when
/// a new version of MorphWorkbench comes online and the StandardBoard.jsonx file
/// indicates that new sections are present. We gracefully handle conditions like this
/// by prepping as complete as BoardEntity as we possibly can. If this stub is used, it will indicate
/// to the UI the reality in an elegant way.
/// </summary>
public class UnknownBoardSectionStub : BoardSection
{
}
