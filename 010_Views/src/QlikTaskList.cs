/*
 * Sets up a filterable, multi-select drop-down of QlikTask items whose item, group and header
 * labels and property names come from resource strings, and fills it with tasks ordered by stream
 * name, then name.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Commands;

internal sealed class QlikTaskList : FilterableDropDown<QlikTask>
{
    private readonly QlikTaskComparer _comparer = new QlikTaskComparer();

    public QlikTaskList()
    {
        SetItemHeader(ResourceStrings.ResolveString(548559483));
        SetItemProperty(ResourceStrings.ResolveString(548613903));
        SetGroupHeader(ResourceStrings.ResolveString(548559467));
        SetGroupProperty(ResourceStrings.ResolveString(548559390));
        SetHeaderText(ResourceStrings.ResolveString(548559467));
        SetIsMultiSelect(true);
    }

    public void InsertSorted(IEnumerable<QlikTask> tasks, QlikTask selected)
    {
        // Tasks with the same StreamName are ordered by Name; tasks that match on both keep their
        // input order because OrderBy is a stable sort.
        var sorted = tasks
            .OrderBy(t => t.StreamName)
            .ThenBy(t => t.Name)
            .ToList();
        SetItems(sorted, selected, _comparer, false, 0);
    }
}
