/*
 * Turns an event and project details into journal section records, passing each record through a
 * check that returns it or fails.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.ActionsJournal;
[System.Serializable]
public static class EventMetadataSectionSerializer
{
    /// <summary>
    /// Every section gets the fixed value 1 in its fourth argument, and fails if any property is
    /// invalid.
    /// </summary>
    public static EventMetadataSection Serialize(EventBase e) => new EventMetadataSection(
        e.EventId,
        e.eventName,
        e.eventCategory,
        1,
        e._timestamp).DataOrFailIfAnyPropertyIsNotValid();
}
[System.Serializable]
public static class ProjectDetailsSectionSerializer
{
    /// <summary>
    /// Only null properties fail here, unlike the validity check used for event metadata.
    /// </summary>
    public static ProjectDetailsSection Serialize(ProjectDetails projectDetails) => new ProjectDetailsSection(
        projectDetails.projectPath,
        projectDetails.projectLastEditedTimestamp).DataOrFailIfAnyPropertyIsNull();
}
