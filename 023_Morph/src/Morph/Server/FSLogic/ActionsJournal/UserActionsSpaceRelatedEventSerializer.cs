/*
 * Builds a journal record for a space-related user action. It serializes the event's metadata,
 * initiator context and event source into sections, then adds the space name and any project
 * details.
 */
using System;
using System.Data.SQLite;
using Microsoft.FSharp.Core;
using System.Dynamic;

using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Scheduler;


namespace Morph.Server.FSLogic.ActionsJournal
{
    /// <summary>
    /// Serialize the records for the journal table Actions
    /// </summary>
    [Serializable]
    public class UserActionsSpaceRelatedEventSerializer
    {
        public JournalEventFullRecord ToJournalEventFullRecord(UserActionsSpaceRelatedEvent e)
        {
            // Project details are added only when the event implements IHasProjectDetails with a
            // non-null value. Otherwise this is null, which F# reads as None.
            var projectMetadata = e is IHasProjectDetails hasProjDetails && hasProjDetails.ProjectDetails is { } details
                ? FSharpOption<ProjectDetailsSection>.Some(new ProjectDetailsSection(details.Value.projectPath, details.Value.projectLastEditedTimestamp))
                : null;
            var generalSection = EventMetadataSectionSerializer.Serialize(e);
            var initiatorContextSection = InitiatorSectionSerializer.Serialize(e.initiatorContext);
            var eventSourceSection = EventSourceTypeSectionSerializer.Serialize(e.EventSource);

            // The space name is always set, and the last two sections stay empty.
            return new JournalEventFullRecord(FSharpOption<string>.Some(e.space.Name), generalSection, initiatorContextSection, eventSourceSection, projectMetadata, null, null);
        }
    }
}
