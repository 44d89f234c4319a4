using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.CSContracts;

// The raise-issue action editor tells whether the user changed the attachments by comparing its working copy with
// the action's (IssueAttachmentDefinitionComparer, as RaiseIssueActionControl does): another server file path is a
// change to keep.
public class IssueAttachmentCompareTests
{
    [Fact]
    public void A_server_file_attachment_given_another_path_differs_from_the_saved_one()
    {
        var saved = new IssueAttachmentDefinitionCollection { new IssueAttachmentDefinition(IssueAttachmentType.ServerFile) { ServerFilePath = new TypifiedText("in/a.csv") } };
        var edited = new IssueAttachmentDefinitionCollection(saved.Select(a => a.Clone()));
        edited[0].ServerFilePath = new TypifiedText("in/b.csv");

        Assert.False(edited.SequenceEqual(saved, new IssueAttachmentDefinitionComparer()));
    }
}
