/*
 * Adapts the generic task-list editor to the LinkedJobs collection of Job(). It reads, adds,
 * removes and replaces entries there, creates a JobEntry for each new row, and supplies localized
 * texts for the list, the title and the empty label.
 */
using System.Collections.Generic;
using System.Linq;
using static Morph.CSContracts.Localization.Localizer;

namespace App.Controls;

internal sealed class ChildItemEditor : AbstractTaskListEditor
{
    public ChildItemEditor()
    {
    }

    protected override IEnumerable<CommandBase> GetCommandsFromTask()
    {
        return Job().LinkedJobs;
    }

    protected override CommandBase GetNewCommand()
    {
        return new JobEntry();
    }

    protected override void AddEntry(CommandBase entry)
    {
        // The cast throws InvalidCastException for any CommandBase that is not a JobEntry;
        // GetNewCommand creates only JobEntry items.
        Job().LinkedJobs.Add((JobEntry) entry);
    }

    protected override void RemoveEntry(CommandBase entry)
    {
        Job().LinkedJobs.Remove((JobEntry) entry);
    }

    protected override void SetEntries(IEnumerable<CommandBase> entries)
    {
        Job().LinkedJobs = new ElementCollection<JobEntry>(entries.Cast<JobEntry>());
    }

    protected override string GetCommandsListText() => Localize("MessageHistory");

    protected override string GetTitle() => Localize("MessageHistoryClearHistoryTip");

    protected override string GetNoItemLabel() => Localize("MessageHistorySaveTip");
}
