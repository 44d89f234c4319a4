namespace Morph.Server.FSLogic.Models.EmailModels;

using System;
using Microsoft.FSharp.Core;
using Models.Spaces;

public sealed partial class TaskFailedEmailModel
{
    public TaskFailedEmailModel(DateTime serverTime, FSharpOption<Uri> journalEntryUrl, FSharpOption<Uri> taskEditUrl, string initiatedBy, string spaceName, string scheduleAsText, FSharpOption<string> projectName, MorphError[] errors, NotificationsSuppression notificationsSuppression, string taskNote)
    {
        this.serverTime = serverTime;
        this.journalEntryUrl = journalEntryUrl;
        this.taskEditUrl = taskEditUrl;
        this.initiatedBy = initiatedBy;
        this.spaceName = spaceName;
        this.scheduleAsText = scheduleAsText;
        this.projectName = projectName;
        this.errors = errors;
        this.notificationsSuppression = notificationsSuppression;
        this.taskNote = taskNote;
    }
}
