using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Xunit;

namespace Morph.Tests.CSContracts;

public sealed class ImportJiraActionTests
{
    [Fact]
    public void The_import_mode_reads_back_and_selects_its_command()
    {
        var action = new ImportJiraAction { ImportMode = JiraImportMode.ListIssueTypes };

        var read = new ImportJiraAction();
        read.ReadOverride(action.Save("action"));

        Assert.Equal(JiraImportMode.ListIssueTypes, read.ImportMode);
        Assert.Same(read.CommandListIssueTypes, read.Command);
    }

    [Fact]
    public void A_clone_runs_its_own_commands_not_the_original_ones()
    {
        var action = new ImportJiraAction { ImportMode = JiraImportMode.ListProjects };

        var clone = (ImportJiraAction)action.Clone();

        Assert.Equal(JiraImportMode.ListProjects, clone.ImportMode);
        Assert.Same(clone.CommandListProjects, clone.Command);
        Assert.NotSame(action.CommandListProjects, clone.CommandListProjects);
        Assert.Same(clone, clone.CommandListProjects.Action);
        Assert.Same(clone, clone.CommandListIssues.Action);
    }
}
