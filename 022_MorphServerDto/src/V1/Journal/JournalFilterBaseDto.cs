/*
 * Empty base that journal filters derive from, as the generic constraint on request DTOs requires.
 */
namespace Morph.Server.Dto.V1.Journal
{
    public abstract class JournalFilterBaseDto
    {
    }
}
