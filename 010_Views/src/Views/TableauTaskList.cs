/*
 * Lists Tableau tasks with name and type sort keys and grouping on the type key, and inserts new
 * tasks at a sorted position. InsertSorted builds a copy ordered by task type, then by name, and
 * hands it with the new task and a task comparer to the base insert.
 */
using System.Linq;

namespace Views
{

    internal sealed class TableauTaskList : ColumnListBase<global::Morph.CSContracts.Commands.TableauTask>
    {

        public TableauTaskList()
        {
            base.SetNameSortKey(ResourceStrings.Lookup(1419652791));
            base.SetNameDescendingSortKey(ResourceStrings.Lookup(1419670717));
            base.SetTypeSortKey(ResourceStrings.Lookup(1419648988));
            base.SetTypeDescendingSortKey(ResourceStrings.Lookup(1419649004));
            // Uses the same looked-up key as the ascending type sort.
            base.SetGroupKey(ResourceStrings.Lookup(1419648988));
            base.SetGroupingEnabled(true);
        }

        public void InsertSorted(
            global::System.Collections.Generic.IEnumerable<global::Morph.CSContracts.Commands.TableauTask> tasks,
            global::Morph.CSContracts.Commands.TableauTask task)
        {
            // A new list is built and the input is not reordered; a null sequence throws
            // ArgumentNullException, and null names sort first under the default string comparer.
            global::System.Collections.Generic.List<global::Morph.CSContracts.Commands.TableauTask> sortedTasks = tasks
                .OrderBy<global::Morph.CSContracts.Commands.TableauTask, global::Morph.CSContracts.TableauTaskType>(
                    new global::System.Func<global::Morph.CSContracts.Commands.TableauTask,
                        global::Morph.CSContracts.TableauTaskType>(
                        delegate(global::Morph.CSContracts.Commands.TableauTask item) { return item.TaskType; }))
                .ThenBy<global::Morph.CSContracts.Commands.TableauTask, string>(
                    new global::System.Func<global::Morph.CSContracts.Commands.TableauTask, string>(
                        delegate(global::Morph.CSContracts.Commands.TableauTask item) { return item.Name; })).ToList<global::Morph.CSContracts.Commands.TableauTask>();
            base.InsertItem(sortedTasks, task, new global::Morph.CSContracts.Commands.TableauTaskComparer(), false, 0);
        }
    }
}
