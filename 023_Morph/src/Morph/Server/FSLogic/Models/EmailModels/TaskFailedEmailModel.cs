/*
 * Carries the data for an email reporting a failed task, including the space, schedule, initiator
 * and the errors raised.
 */
namespace Morph.Server.FSLogic.Models.EmailModels;

using System;
using Microsoft.FSharp.Core;
using Models.Spaces;

[Serializable]
public sealed partial class TaskFailedEmailModel : EmailModelBase
{
    // ReSharper disable InconsistentNaming

    internal string taskNote;
    /// <summary>
    /// taskEditUrl, projectName and journalEntryUrl are F# options, so an absent value is None
    /// rather than null.
    /// </summary>
    internal FSharpOption<Uri> taskEditUrl;
    internal string spaceName;
    internal DateTime serverTime;
    internal string scheduleAsText;
    internal FSharpOption<string> projectName;
    internal NotificationsSuppression notificationsSuppression;
    internal FSharpOption<Uri> journalEntryUrl;
    internal string initiatedBy;
    internal MorphError[] errors;

    // ReSharper restore InconsistentNaming
}
