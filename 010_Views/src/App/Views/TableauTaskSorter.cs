/*
 * Configures a searchable column picker of TableauTask items from resource strings. Sort orders
 * tasks by TaskType, then Name, and loads them with the selected task and a TableauTaskComparer.
 */
namespace App.Views
{
	using System.Collections.Generic;
	using System.Linq;

	using Morph.CSContracts.Commands;

	internal sealed class TableauTaskSorter : ColumnPickerBase<TableauTask>
	{
		public TableauTaskSorter()
		{
			this.SetTitle(StringResources.Get(1620338575));
			this.SetSubtitle(StringResources.Get(1620348514));
			this.SetDisplayMemberPath(StringResources.Get(1620339573));
			this.SetSortMemberPath(StringResources.Get(1620339557));
			this.SetSearchMemberPath(StringResources.Get(1620339573));
			this.SetSearchEnabled(true);
		}

		public void Sort(IEnumerable<TableauTask> tasks, TableauTask selectedTask)
		{
			// Tasks of the same type are listed by name.
			List<TableauTask> sortedTasks = tasks
				.OrderBy(task => task.TaskType)
				.ThenBy(task => task.Name)
				.ToList();

			this.LoadItems(sortedTasks, selectedTask, new TableauTaskComparer(), false, 0);
		}
	}
}
