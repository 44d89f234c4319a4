namespace Morph.Server.FSLogic.Models.EmailModels;

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// Input model for task trigger failed email notification.
/// </summary>
[Serializable]
public sealed class TaskTriggerFailedModel : EmailModelBase
{
    // ReSharper disable InconsistentNaming
    internal string triggerType;
    /// <summary>
    /// Optional, so the e-mail can still be sent without an edit link.
    /// </summary>
    internal FSharpOption<Uri> triggerEditUrl;
    internal string triggerDescription;
    internal string taskNote;
    internal FSharpOption<Uri> taskEditUrl;
    internal string spaceName;
    /// <summary>
    /// This is server time, not the recipient's local time.
    /// </summary>
    internal DateTime serverTime;
    internal FSharpOption<string> projectName;
    /// <summary>
    /// Error texts are plain strings here, unlike the typed errors of a failed task.
    /// </summary>
    internal string[] errors;
    // ReSharper restore InconsistentNaming
}
