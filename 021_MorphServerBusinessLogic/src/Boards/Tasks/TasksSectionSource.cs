/*
 * Chooses between the NoGroupTasks and GroupTasks sources for a tasks board section.
 */
namespace Morph.Server.BusinessLogic.Boards.Tasks;

public enum TasksSectionSource
{
    NoGroupTasks,
    GroupTasks
}
