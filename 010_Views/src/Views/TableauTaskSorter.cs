/*
 * Shows Tableau tasks in a list editor, grouped and labelled by task type under a read-only root
 * node. SortTasks orders the tasks, then passes them with the active item to UpdateItems.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed class TableauTaskSorter : ListEditorBase<TableauTask>
    {
        public TableauTaskSorter()
        {
            SetRootHeader("Tableau Tasks");
            SetUpdateTask("Update");
            SetRolePropertyPath(nameof(TableauTask.TaskType));
            SetNamePropertyPath(nameof(TableauTask.Name));
            SetGroupPropertyPath(nameof(TableauTask.TaskType));
            SetRootNodeIsReadOnly(true);
        }

        public void SortTasks(IEnumerable<TableauTask> value, TableauTask activeItem)
        {
            // Orders by type, then by name, so tasks of one type appear alphabetically.
            var sortedValue = value
                .OrderBy(x => x.TaskType)
                .ThenBy(x => x.Name)
                .ToList();
            UpdateItems(sortedValue, activeItem, new TableauTaskComparer(), false, 0);
        }
    }
}
