namespace Morph.Server.FSLogic.Models.EmailModels;

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// Input model for issue assignment email notification.
/// </summary>
[Serializable]
public sealed partial class IssueAssignedEmailModel : EmailModelBase
{
    // ReSharper disable InconsistentNaming
    internal FSharpOption<Uri> issueUrl;
    /// <summary>
    /// Null when no link can be built, and the e-mail then shows no issue link.
    /// </summary>
    internal string issueTitle;
    internal string issueSlug;
    /// <summary>
    /// The description is optional, and only its presence should add a description block.
    /// </summary>
    internal FSharpOption<string> issueDescription;
    internal string assigneeDisplayName;
    // ReSharper restore InconsistentNaming
}
