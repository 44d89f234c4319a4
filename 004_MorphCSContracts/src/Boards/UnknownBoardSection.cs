/*
 * A board section that adds no members to BoardSection.
 */
namespace Morph.CSContracts.Boards
{
    public class UnknownBoardSection : BoardSection
    {
        public UnknownBoardSection() { }
    }
}
