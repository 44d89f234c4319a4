/*
 * Builds a journal record from an event with context. Space name and project details are filled in
 * only when the event implements the matching interface, with space ids resolved to names through
 * the injected spaces service. Metadata, initiator and event source are each handed to their own
 * static section serializer.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.ActionsJournal;

[Serializable]
public class EventBaseWithContextSerializer
{
	internal ISpacesService spacesService;

	public EventBaseWithContextSerializer(ISpacesService spacesService)
	{
		this.spacesService = spacesService;
	}

	public JournalEventFullRecord ToJournalEventFullRecord(
		EventBaseWithContext e)
	{
		object s = e;
		// Project details are attached only when the event has them; otherwise the option stays
		// null, which F# reads as None.
		var pd = s is IHasProjectDetails projectDetails
			&& projectDetails.ProjectDetails is {} v
				? FSharpOption<ProjectDetailsSection>.Some(new ProjectDetailsSection(v.Value.projectPath, v.Value.projectLastEditedTimestamp).DataOrFailIfAnyPropertyIsNull())
				: null;
		// A direct space takes priority over a space id. If the service finds no space for the id,
		// the raw id is recorded as the name.
		var spaceName = s is IHasServerSpace spaceWithField
			? FSharpOption<string>.Some(spaceWithField.Space.Name)
			: s is IHasServerSpaceNameOrSpaceId spaceIdWithField
				? FSharpOption<string>.Some(
					spacesService.TryGetSpace(spaceIdWithField.SpaceId)?.Value.Name 
						?? spaceIdWithField.SpaceId)
				: null;	
		
		return new (
			spaceName,
			EventMetadataSectionSerializer.Serialize(e),
			InitiatorSectionSerializer.Serialize(e.initiatorContext),
			EventSourceTypeSectionSerializer.Serialize(e.EventSource),
			pd,
			null,
			null);
	} 
}
