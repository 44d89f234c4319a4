namespace Morph.Server.FSLogic.Models.EmailModels;

using System;
using Microsoft.FSharp.Core;

public sealed partial class IssueAssignedEmailModel
{
    public IssueAssignedEmailModel(string assigneeDisplayName, string issueSlug, string issueTitle, FSharpOption<string> issueDescription, FSharpOption<Uri> issueUrl)
    {
        this.assigneeDisplayName = assigneeDisplayName;
        this.issueSlug = issueSlug;
        this.issueTitle = issueTitle;
        this.issueDescription = issueDescription;
        this.issueUrl = issueUrl;
    }
}
