/*
 * Which tasks a tasks section shows: tasks that have no group, or tasks from one group.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum TasksSectionSource
    {
        [Description("Show tasks without a group")]
        NoGroupTasks = 0,
        [Description("Show tasks from group")]
        GroupTasks = 1
    }
}
